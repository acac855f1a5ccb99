/*
 * Reads a named parameter from an HTTP request for the authorization attributes, trying the query
 * string first and then the JSON body. Reading the body buffers it in memory and puts that copy
 * back on the request so later readers still see it. Every failure is logged and becomes a default
 * value instead of an exception.
 */
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    public class AttributeHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public string GetHttpRequestBody(HttpContext httpContext)
        {
            if (httpContext == null)
            {
                return null;
            }

            string jsonString = string.Empty;
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                StreamReader stm = new StreamReader(memoryStream);
                // The body is copied into memory and rewound to be read. It is then rewound again
                // so the stream put back as Request.Body starts at position zero.
                httpContext.Request.Body.CopyTo(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);
                jsonString = stm.ReadToEnd();
                memoryStream.Seek(0, SeekOrigin.Begin);
                httpContext.Request.Body = memoryStream;
                stm.DiscardBufferedData();
            }
            catch (Exception ex)
            {
                Log.Error("Get Json object failed.", ex);
            }
            return jsonString;
        }

        public T GetJsonValue<T>(dynamic jsonObject, string fieldName)
        {
            try
            {
                dynamic fieldValue = jsonObject[fieldName];
                return (T)(fieldValue);
            }
            catch (Exception ex)
            {
                Log.Error("Get Json value failed.", ex);
            }
            return default(T);
        }

        public T GetParamValue<T>(HttpContext httpContext, string paramName)
        {
            T value = default(T);
            try
            {
                //query string
                if (httpContext.Request.Query.ContainsKey(paramName))
                {
                    StringValues strValues = httpContext.Request.Query[paramName];
                    // Only the first value counts; ?leafid=42 gives "42", which Convert.ChangeType
                    // turns into 42L.
                    string fieldValue = strValues[0];
                    return (T)Convert.ChangeType(fieldValue, typeof(T));
                }

                //body
                object jsonObj = JsonConvert.DeserializeObject(GetHttpRequestBody(httpContext).ToLower());
                // The body was lowercased before parsing, so only a lowercase paramName such as
                // leafid can match its keys.
                if (jsonObj != null)
                {
                    return GetJsonValue<T>(jsonObj, paramName);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Get " + paramName + " value failed.", ex);
            }
            return value;
        }
    }
}
