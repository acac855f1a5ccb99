/*
 * Holds a table of characters paired with plain replacements, stored as one string of
 * "character:replacement" entries separated by '$'. ToArray splits it into those entries.
 * Splitting each entry on ':' and any lookup are left to the caller.
 */
namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    internal static class SpecialCharacter
    {
        public const string Special = "£:l$µ:u$²:2$³:3$Á:a$À:a$Â:a$Ä:a$Ă:a$Ā:a$Ã:a$Å:a$Ą:a$Æ:a$Ć:c$Ċ:c$Ĉ:c$Č:c$Ç:c$Ď:d$Đ:d$Ð:d$É:e$È:e$Ė:e$Ê:e$Ë:e$Ě:e$Ē:e$Ę:e$Ġ:g$Ĝ:g$Ğ:g$Ģ:g$Ĥ:h$Ħ:h$Í:i$Ì:i$İ:i$Î:i$Ï:i$Ī:i$Ĩ:i$į:j$ĮČ:j$Ĵ:j$ĸ:k$Ķ:k$Ĺ:l$Ľ:l$Ļ:l$Ł:l$Ń:n$Ň:n$Ñ:n$Ņ:n$Ŋ:n$Ó:o$Ò:o$Ô:o$Ö:o$Ō:o$Õ:o$Ő:o$Ø:o$Ŕ:r$Ř:r$Ŗ:r$Ś:s$Ŝ:s$Š:s$Ş:s$ß:b$Ť:t$Ţ:t$ŧ:t$ŦŽ:t$Ú:u$Ù:u$Û:u$Ü:u$Ŭ:u$Ū:u$Ũ:u$ů:u$Ų:u$Ű:u$Ý:y$ÿ:y$Ź:z$Ż:z$Ž:z$á:a$à:a$â:a$ä:a$ă:a$ā:a$ã:a$å:a$ą:a$æ:a$ć:c$ċ:c$ĉ:c$č:c$ç:c$ď:d$đ:d$ð:d$é:e$è:e$ė:e$ê:e$ë:e$ě:e$ē:e$ę:e$ġ:g$ĝ:g$ğ:g$ģ:g$ĥ:h$ħ:h$í:i$ì:i$i:i$î:i$ï:i$ī:i$ĩ:i$į:j$įč:j$ĵ:j$ĸ:k$ķ:k$ĺ:l$ľ:l$ļ:l$ł:l$ń:n$ň:n$ñ:n$ņ:n$ŋ:n$ó:o$ò:o$ô:o$ö:o$ō:o$õ:o$ő:o$ø:o$ŕ:r$ř:r$ŗ:r$ś:s$ŝ:s$š:s$ş:s$ť:t$ţ:t$ŧ:t$ŧž:t$ú:u$ù:u$û:u$ü:u$ŭ:u$ū:u$ũ:u$ů:u$ų:u$ű:u$ý:y$ÿ:y$ź:z$ż:z$ž:z";

        /// <summary>
        /// Builds a new array on every call. The string has no trailing '$', so there is no empty
        /// last entry.
        /// </summary>
        public static string[] ToArray()
        {
            return Special.Split('$');
        }
    }
}
