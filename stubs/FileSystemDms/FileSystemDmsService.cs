// Stand-in for the "File System" DMS driver service, a WCF service of its own that is not in this
// commit. It keeps volumes, folders and files in a folder of this machine (FileSystemDmsStore) and
// is reached in process: DmsBaseRepository gets it as its IDmsDriverService / IDmsDriver channel.
// Operations the store serves are forwarded to it by name and parameter types; every other
// operation of the contract answers with a failed response ("not served by the File System
// stand-in"), which DmsBaseRepository turns into a FaultException as it does for any driver error.
using System;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;

namespace VELTATIA.TRS.WCF.DMS.Implementation.FileSystem
{
    public class FileSystemDmsService : DispatchProxy
    {
        private FileSystemDmsStore _store;

        public static IDmsDriver Create(FileSystemDmsStore store)
        {
            var service = Create<IDmsDriver, FileSystemDmsService>();
            ((FileSystemDmsService)(object)service)._store = store;
            return service;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == nameof(IDisposable.Dispose)) return null;

            var parameterTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();
            var served = typeof(FileSystemDmsStore).GetMethod(method.Name, BindingFlags.Public | BindingFlags.Instance, null, parameterTypes, null);
            if (served != null && served.ReturnType == method.ReturnType)
            {
                try
                {
                    return served.Invoke(_store, args);
                }
                catch (TargetInvocationException e)
                {
                    return Failed(method, e.InnerException?.Message ?? e.Message);
                }
            }

            return Failed(method, method.Name + " is not served by the File System stand-in");
        }

        private static object Failed(MethodInfo method, string message)
        {
            if (typeof(ResponseBase).IsAssignableFrom(method.ReturnType))
            {
                var response = (ResponseBase)Activator.CreateInstance(method.ReturnType);
                response.SetErrorMessage(message);
                return response;
            }

            if (typeof(MessageResponseBase).IsAssignableFrom(method.ReturnType))
            {
                var response = (MessageResponseBase)Activator.CreateInstance(method.ReturnType);
                response.SetErrorMessage(message);
                return response;
            }

            throw new NotSupportedException(message);
        }
    }
}
