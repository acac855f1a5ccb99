/*
 * Plain data holder pairing a message key and content with a MessageDisplayControlSelect choice
 * and a free-text note, with no validation attributes.
 */
using System.ComponentModel.DataAnnotations;
namespace VELTATIA.TRS.API.VLM.Plugin.Models.MessageDisplayControl
{
    public class MessageDisplayControl
    {
        public string MessageKey  {get; set;}
        public string MessageContent  {get; set;}
        public MessageDisplayControlSelect Selection {get; set;}
        public string Note {get; set;}
    }
}
