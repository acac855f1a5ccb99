/*
 * Declares a service that parses strings, with optional custom tags passed as a two-dimensional
 * array.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IStringParserService : IService
    {
        string Parse(string input, string[,] customTags);
        string Parse(string input);
        /// <summary>
        /// This overload is void and takes the array by ref.
        /// </summary>
        void Parse(ref string[] inputs);
    }
}
