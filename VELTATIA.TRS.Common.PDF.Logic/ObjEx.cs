/*
 * Extension helpers for Cos objects. The type tests treat a null reference and COS_TYPE_NONE
 * alike: IsNull is true for both, and every other test is false for both. The Dest helpers read a
 * PDF destination array made of a page, a fit name and parameters, such as [page /XYZ left top
 * zoom] or [page /FitR left bottom right top]. They convert coordinates and zoom to the 1/10000
 * scale.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Interface.Enums;
using System;

namespace VELTATIA.TRS.Common.PDF.Logic
{
    public static class ObjEx
    {
        /// <summary>
        /// Integer, real and the generic number type all count as numbers.
        /// </summary>
        public static bool IsNumber(this ICosObject obj)
        {
            if (obj == null || obj.GetType() == CosTypes.COS_TYPE_NONE) return false;
            else if (obj.GetType() == CosTypes.COS_TYPE_NUMBER) return true;
            else if (obj.GetType() == CosTypes.COS_TYPE_REAL) return true;
            else if (obj.GetType() == CosTypes.COS_TYPE_INTEGER) return true;
            else return false;
        }

        public static bool IsNull(this ICosObject obj)
        {
            if (obj == null || obj.GetType() == CosTypes.COS_TYPE_NONE) return true;
            else return false;
        }

        public static bool IsString(this ICosObject obj)
        {
            if (obj == null || obj.GetType() == CosTypes.COS_TYPE_NONE) return false;
            else if (obj.GetType() == CosTypes.COS_TYPE_STRING) return true;
            else return false;
        }

        public static bool IsName(this ICosObject obj)
        {
            if (obj == null || obj.GetType() == CosTypes.COS_TYPE_NONE) return false;
            else if (obj.GetType() == CosTypes.COS_TYPE_NAME) return true;
            else return false;
        }

        public static bool IsBool(this ICosObject obj)
        {
            if (obj == null || obj.GetType() == CosTypes.COS_TYPE_NONE) return false;
            else if (obj.GetType() == CosTypes.COS_TYPE_BOOLEAN) return true;
            else return false;
        }

        public static bool IsDic(this ICosObject obj)
        {
            if (obj == null || obj.GetType() == CosTypes.COS_TYPE_NONE) return false;
            else if (obj.GetType() == CosTypes.COS_TYPE_DICT) return true;
            else return false;
        }

        public static bool IsArray(this ICosObject obj)
        {
            if (obj == null || obj.GetType() == CosTypes.COS_TYPE_NONE) return false;
            else if (obj.GetType() == CosTypes.COS_TYPE_ARRAY) return true;
            else return false;
        }

        /// <summary>
        /// Returns element 1 as text if it is a string or a name, and an empty string if it is
        /// missing. It returns INHERIT_ZOOM when obj is not an array, or when element 1 has another
        /// type.
        /// </summary>
        public static string GetDestFitViewType(this ICosObject obj)
        {
            if (obj.IsArray())
            {
                ICosObject cosType = obj.ArrayGet(1);
                if (cosType.IsNull()) return "";
                if (cosType.GetType() == CosTypes.COS_TYPE_STRING) return cosType.StringValue();
                if (cosType.GetType() == CosTypes.COS_TYPE_NAME) return cosType.NameValue();
            }
            return "INHERIT_ZOOM";
        }

        /// <summary>
        /// Element 0 is cast straight to ICosObject2, so a value that doesn't implement it throws
        /// InvalidCastException; a missing element gives -1.
        /// </summary>
        public static int GetDestPageIndex(this ICosObject obj)
        {
            ICosObject val = obj.ArrayGet(0);
            if (val.IsNull()) return -1;
            return ((ICosObject2)val).GetPageIndexFromCosObj();
        }

        /// <summary>
        /// Starts with every edge set to initializeValue and fills only the edges the fit type
        /// carries; Fit and FitB return the starting rectangle. For example, [p /XYZ 72 720 0] sets
        /// left to 720000 and top to 7200000, and a top that isn't a number sets top to
        /// int.MaxValue.
        /// </summary>
        public static Rect GetDestZoomRect(this ICosObject obj, int initializeValue = 0)
        {
            Rect rect = new Rect() { top = initializeValue, left = initializeValue, right = initializeValue, bottom = initializeValue }; 
            string szViewType = GetDestFitViewType(obj);

            if (string.Compare(szViewType, "Fit", true) == 0 || string.Compare(szViewType, "FitB", true) == 0)
            {
                return rect;
            }

            ICosObject val = obj.ArrayGet(2);
            // XYZ, Fit, FitB and FitR match ignoring case, while the FitH, FitBH, FitV and FitBV
            // checks are case-sensitive.
            if (string.Compare(szViewType, "XYZ", true) == 0) 
            {
                if (val.IsNumber()) rect.left = FixedHelper.DoubleToFixed(((ICosObject2)val).RealValue());

                val = obj.ArrayGet(3);
                if (val.IsNumber()) rect.top = FixedHelper.DoubleToFixed(((ICosObject2)val).RealValue());
                else rect.top = Int32.MaxValue;
            }
            else if (string.Compare(szViewType, "FitH") == 0 || string.Compare(szViewType, "FitBH") == 0)
            {
                if (val.IsNumber()) rect.top = FixedHelper.DoubleToFixed(((ICosObject2)val).RealValue());
                else rect.top = Int32.MaxValue;
            }
            else if (string.Compare(szViewType, "FitV") == 0 || string.Compare(szViewType, "FitBV") == 0)
            {
                if (val.IsNumber()) rect.left = FixedHelper.DoubleToFixed(((ICosObject2)val).RealValue());
            }
            else if (string.Compare(szViewType, "FitR", true) == 0)
            {
                // FitR parameters come in the order left, bottom, right, top.
                if (val.IsNumber()) rect.left = FixedHelper.DoubleToFixed(((ICosObject2)val).RealValue());
                val = obj.ArrayGet(3);
                if (val.IsNumber()) rect.bottom = FixedHelper.DoubleToFixed(((ICosObject2)val).RealValue());
                val = obj.ArrayGet(4);
                if (val.IsNumber()) rect.right = FixedHelper.DoubleToFixed(((ICosObject2)val).RealValue());
                else rect.top = Int32.MaxValue;
                val = obj.ArrayGet(5);
                if (val.IsNumber()) rect.top = FixedHelper.DoubleToFixed(((ICosObject2)val).RealValue());
                else rect.top = Int32.MaxValue; 
            }

            return rect;
        }

        /// <summary>
        /// Only an exact-case XYZ reads element 4. A number there is scaled to 1/10000, so 1.5
        /// gives 15000, and anything else leaves initializeValue.
        /// Translation.GetMagnificationValueFromString then reads a zoom of 0 as INHERIT_ZOOM.
        /// </summary>
        public static int  GetDestZoom(this ICosObject obj, int initializeValue = 0)
        {
            int xyzZoom = initializeValue;
            string szViewType = GetDestFitViewType(obj);

            if (string.Compare(szViewType, "XYZ") == 0)
            {
                var cosType = obj.ArrayGet(4);
                if (cosType.IsNumber())
                {
                    xyzZoom = FixedHelper.DoubleToFixed(((ICosObject2)cosType).RealValue());
                }
            }

            return xyzZoom;
        }
    }
}
