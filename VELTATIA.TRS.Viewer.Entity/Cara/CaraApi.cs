/*
 * Supplies the relative endpoint paths of a remote document API as static read-only properties
 * that keep no state and need no call order. Each path is rebuilt on every read by prefixing
 * CurrentApiVersion, so changing that one property moves every route; Login, for example, reads as
 * "api/session/login". The paths carry no host and no leading slash, so they must be joined to a
 * base address before use.
 */
using System;

namespace VELTATIA.TRS.Viewer.Entity.Cara
{
    public class CaraApi
    {
        /// <summary>
        /// The value is the fixed segment "api" with no version number in it, and every other
        /// property here starts with it.
        /// </summary>
        public static string CurrentApiVersion
        {
            get
            {
                return "api";
            }
        }

        /// <summary>
        /// Login, AuthToken, LoginWithToken, SessionInfo and SessionLogout all sit under the
        /// session segment, e.g. "api/session/auth_token".
        /// </summary>
        public static string Login
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/session/login";
            }
        }

        public static string AuthToken
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/session/auth_token";
            }
        }

        public static string LoginWithToken
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/session/login_with_token";
            }
        }

        public static string SessionInfo
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/session/info";
            }
        }

        public static string SessionLogout
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/session/logout";
            }
        }

        /// <summary>
        /// TypeList reads "api/type/list" and Type reads "api/type". The single-item route is the
        /// bare segment, not a sub-path.
        /// </summary>
        public static string TypeList
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/type/list";
            }
        }

        public static string Type
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/type";
            }
        }

        /// <summary>
        /// The four folder routes share "api/folder/"; FolderByPath reads "api/folder/by_path",
        /// with an underscore.
        /// </summary>
        public static string FolderList
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/folder/list";
            }
        }

        public static string FolderByPath
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/folder/by_path";
            }
        }

        public static string FolderCreate
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/folder/create";
            }
        }

        public static string FolderDelete
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/folder/delete";
            }
        }

        public static string FolderRename
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/folder/rename";
            }
        }

        public static string Search
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/search";
            }
        }

        /// <summary>
        /// Base object route. Every property from ObjStream through Components adds one sub-path to
        /// it.
        /// </summary>
        public static string Object
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/object";
            }
        }

        /// <summary>
        /// File is its own top-level segment, "api/file", not a sub-path of the object route.
        /// </summary>
        public static string File
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/file";
            }
        }

        /// <summary>
        /// The member name and the path differ: this reads "api/object/export".
        /// </summary>
        public static string ObjStream
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/object/export";
            }
        }

        public static string ObjDump
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/object/dump";
            }
        }

        public static string CheckOut
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/object/checkout";
            }
        }

        public static string CheckIn
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/object/checkin";
            }
        }

        /// <summary>
        /// Reads "api/object/cancel_checkout", so search by that text, not by the member name, when
        /// matching server routes.
        /// </summary>
        public static string UndoCheckout
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/object/cancel_checkout";
            }
        }

        /// <summary>
        /// Deletes go under the object route, unlike FolderDelete, which uses the folder route.
        /// </summary>
        public static string DeleteObject
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/object/delete";
            }
        }

        public static string Rendition
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/object/rendition";
            }
        }

        public static string Components
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/object/components";
            }
        }

        /// <summary>
        /// Sits under "api/tools", outside both the object and folder routes.
        /// </summary>
        public static string QueryApi
        {
            get
            {
                return CaraApi.CurrentApiVersion + "/tools/query";
            }
        }
    }
}
