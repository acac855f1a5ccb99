/*
 * Replaces an error message's resource key with the text from the first localizer that has it,
 * then fills in its parameters. The expected parameter count is read from the key itself.
 */
using VELTATIA.TRS.API.Core.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using System.Linq;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class ErrorMessageHelper
    {
        #region Method
        public void FormatMessage(ErrorMessage msg,
          params IStringLocalizer[] localizers)
        {
            if (msg.Params == null)
            {
                msg.Params = new System.Collections.Generic.List<string>();
            }
            int totalParams;
            // The count is the one character after the last dot. For "Favorites.Added.4" it is 4;
            // a non-digit leaves it at 0.
            int.TryParse(msg.Message.Substring(msg.Message.LastIndexOf('.') + 1, 1), out totalParams);
            LocalizedString formatedMessage;
            // Uses the first localizer whose lookup finds the key. If none does, the early return
            // leaves the message as the raw key.
            formatedMessage = localizers.Select(x => x[msg.Message]).Where(resx => !resx.ResourceNotFound).FirstOrDefault();
            if (formatedMessage == null)
                return;
            msg.Message = formatedMessage.Value;
            // When the counts match, parameters fill {0}..{n} in order. Otherwise two or more
            // parameters are joined into {0}, each after a CRLF: count 1 with ["a","b"] gives
            // "\r\na\r\nb". A single mismatched parameter is not applied.
            if (msg.Params.Count > 0 && msg.Params.Count == totalParams)
            {
                msg.Message = string.Format(msg.Message, msg.Params.ToArray());
            }
            else if (msg.Params.Count > 1)
            {
                string param = "";
                foreach (var m in msg.Params)
                {
                    param = param + "\r\n" + m;
                }
                msg.Message = string.Format(msg.Message, param);
            }
        }
        #endregion
    }
}
