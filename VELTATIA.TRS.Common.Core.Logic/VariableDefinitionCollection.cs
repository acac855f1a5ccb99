using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Core.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// An ordered list of the definitions of one PubVariable. Order matters because both the
    /// pattern and the splitting assign meaning by position.
    /// </summary>
    public class VariableDefinitionCollection : CollectionBase
    {
        private PubVariable _owner = null;

        public VariableDefinitionCollection(PubVariable var)
        {
            // The identifier definition is added here, so a new collection is never empty and
            // starts with the identifier.
            this._owner = var;

            Add(new IdentifierVariableDefinition(var));
        }

        public PubVariable Owner
        {
            get { return _owner; }
        }

        public VariableDefinition this[int index]
        {
            get
            {
                return (VariableDefinition)this.List[index];
            }

            set
            {
                this.List[index] = value;
            }
        }

        public int Add(VariableDefinition value)
        {
            return this.List.Add(value);
        }

        public int IndexOf(VariableDefinition value)
        {
            return this.List.IndexOf(value);
        }

        public VariableDefinition[] GetWithType(VariableDefinitionType type)
        {
            ArrayList processors = new ArrayList();

            foreach (VariableDefinition definition in this)
            {
                if (definition.Type == type)
                    processors.Add(definition);
            }

            // Returns an empty array, never null, when nothing matches.
            return processors.ToArray(typeof(VariableDefinition)) as VariableDefinition[];
        }

        public VariableDefinition[] GetWithType(Type type)
        {
            ArrayList processors = new ArrayList();

            foreach (VariableDefinition definition in this)
            {
                // Compares the exact runtime type, so subclasses of the given type are not
                // returned.
                if (definition.GetType() == type)
                    processors.Add(definition);
            }

            return processors.ToArray(typeof(VariableDefinition)) as VariableDefinition[];
        }

        public VariableDefinition GetFirst()
        {
            if (this.Count > 0)
                return this[0];
            else
                return null;
        }

        public VariableDefinition GetLast()
        {
            if (this.Count > 0)
                return this[this.Count - 1];
            else
                return null;
        }

        public void Insert(int index, VariableDefinition value)
        {
            this.List.Insert(index, value);
        }

        public void Remove(VariableDefinition value)
        {
            this.List.Remove(value);
        }

        public bool Contains(VariableDefinition value)
        {
            return this.List.Contains(value);
        }

        public bool Contains(VariableDefinitionType type)
        {
            foreach (VariableDefinition definition in this)
            {
                if (definition.Type == type)
                    return true;
            }

            return false;
        }

        private void Sort()
        {
            // The identifier goes to index 0 and the attribute identifier to index 1.
            // GetFullRegexString appends parts in list order, and the splitting code reads
            // positions 0 and 1 by these roles. Other definitions keep their insertion order.
            // Insert at 1 needs another entry ahead, normally the identifier added by the
            // constructor.
            if (Contains(VariableDefinitionType.Identifier))
            {
                VariableDefinition var = GetWithType(VariableDefinitionType.Identifier)[0];
                Remove(var);
                Insert(0, var);
            }

            if (Contains(VariableDefinitionType.AttributeIdentifier))
            {
                VariableDefinition var = GetWithType(VariableDefinitionType.AttributeIdentifier)[0];
                Remove(var);
                Insert(1, var);
            }
        }

        public string GetFullRegexString()
        {
            bool newOptionalStringPart = false;

            Sort();

            StringBuilder result = new StringBuilder(@"\{");

            for (int i = 0; i < Count; i++)
            {
                VariableDefinition definition = this[i];

                switch (definition.Type)
                {
                    // The identifier is first and takes no leading colon. Every later part is
                    // colon-delimited, matching the split on ':' in SplitFormatString.
                    case VariableDefinitionType.Identifier:
                        result.Append(definition.Regex);
                        break;
                    case VariableDefinitionType.AttributeIdentifier:
                        result.Append(":");
                        result.Append(definition.Regex);
                        break;
                    // The number format adds nothing to the pattern. Its value is any part without
                    // '=' that GetValuesFromMatch finds outside the fixed positions.
                    case VariableDefinitionType.NumberFormat:
                        break;
                    case VariableDefinitionType.Metadata:
                        result.Append(":");
                        result.Append(definition.Regex);
                        break;
                    case VariableDefinitionType.MultiLanguage:
                        // All MultiLanguage and UserDefinedMappingPair parts share one group,
                        // opened here and closed with )* after the loop, so each may occur zero or
                        // more times in any order. Example: identifier R1, attribute R2,
                        // multi-language R3 and mapping pair n with R4 give
                        // \{R1:R2((:R3)?(:n='R4')?)*\}.
                        if (!newOptionalStringPart)
                        {
                            newOptionalStringPart = true;
                            result.Append("(");
                        }
                        result.Append("(:");
                        result.Append(definition.Regex);
                        result.Append(")?");
                        break;
                    case VariableDefinitionType.UserDefinedMappingPair:
                        if (!newOptionalStringPart)
                        {
                            newOptionalStringPart = true;
                            result.Append("(");
                        }
                        result.Append("(:");
                        result.Append(definition.VariableName);
                        result.Append("=");
                        result.Append("'");
                        result.Append(definition.Regex);
                        result.Append("'");
                        result.Append(")?");
                        break;
                    case VariableDefinitionType.MetadataCategory:
                        result.Append(":");
                        result.Append(definition.Regex);
                        break;
                }
            }

            if (newOptionalStringPart)
                result.Append(")*");

            // The pattern has no ^ or $ anchors, so it also finds placeholders inside longer text.
            result.Append(@"\}");

            return result.ToString();
        }

        /// <summary>
        /// Creates a hash where key=PropertyName, value=PropertyValue; NOTE: value is a always string atm eg. there is no static value converting
        /// </summary>
        /// <param name="match"></param>
        public Hashtable GetValuesFromMatch(Match match)
        {
            // Positions follow the order set by Sort: 0 is the identifier, 1 the attribute
            // identifier or else the metadata category, and 2 the metadata. When both attribute
            // and category exist, part 1 is taken as the attribute. Later parts become key/value
            // pairs if they contain '=', otherwise the number format.
            string[] splitMatch = SplitFormatString(match);
            Hashtable hash = new Hashtable();

            for (int i = 0; i < splitMatch.Length; i++)
            {

                string s = splitMatch[i];
                // Keys for the fixed positions are read from new definition instances created only
                // for their name properties.
                if (i == 0)
                {
                    // The identifier attribute always comes first
                    hash.Add(new IdentifierVariableDefinition().IdentifierVarName, s);
                }
                else if (i == 1 && Contains(VariableDefinitionType.AttributeIdentifier))
                {
                    // The identifier attribute always comes second IF IT EXISTS
                    hash.Add(new AttributeVariableDefinition().AttributeVarName, s);
                }
                else if (i == 1 && Contains(VariableDefinitionType.MetadataCategory))
                {
                    // The metadata category name always comes second IF IT EXISTS
                    hash.Add(new MetadataCategoryVariableDefinition().MetadataCategoryVarName, s);
                }
                else if (i == 2 && Contains(VariableDefinitionType.Metadata))
                {
                    // The metadata property name always comes third IF IT EXISTS
                    hash.Add(new MetadataVariableDefinition().MetadataVarName, s);
                }
                else
                {
                    // The rest depends on what user has specified
                    // Number format is numbers that belongs to the Identifier tag
                    // but specifies what format specifia the Identifier number name

                    if (s.IndexOf("=") > -1)
                    {
                        //This value contains the split char (in param tag) and is escaped with '                        
                        int index = s.IndexOf("=");
                        // The split is at the first '=' only, so the value may itself contain '='.
                        // Example: text='Swedish tax rules' gives key text and value 'Swedish tax
                        // rules'.
                        string key = s.Substring(0, index);

                        string value = s.Substring(index + 1);
                        // Remove ' chars
                        value = value.Remove(0, 1);
                        // Drops the first and last character, expected to be quotes, leaving
                        // Swedish tax rules. A value under two characters makes Remove throw.
                        value = value.Remove(value.Length - 1, 1);

                        // Multi language and UserDefinedMappingPairs are added to the hash like any other value
                        if (hash.ContainsKey(key))
                        {
                            // A repeated key keeps the value of the last part seen.
                            hash[key] = value;
                        }
                        else
                        {
                            hash.Add(key, value);
                        }
                    }
                    else
                    {
                        // Every part without '=' past the fixed positions targets the same
                        // number-format key, so only the last such part is kept.
                        if (hash.ContainsKey(new NumberFormatVariableDefinition().NumberFormatVarName))
                        {
                            hash[new NumberFormatVariableDefinition().NumberFormatVarName] = s;
                        }
                        else
                        {
                            hash.Add(new NumberFormatVariableDefinition().NumberFormatVarName, s);
                        }
                    }
                }
            }

            return hash;
        }

        /// <summary>
        /// Split the match string into its parts
        /// "{TS0001:taxrule=text='Swedish tax rules':text='English tax rules'}" -> tyields
        ///		- TS0001
        ///		- taxrule
        ///		- text='Swedish tax rules'
        ///		- text='English tax rules'
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        private string[] SplitFormatString(Match match)
        {
            // Example format: {identifierformat:attribute:multilanguagetext:identifierformat=identifierformattext}

            // Remove start and end brackets {...}
            string matchedValue = match.Value.Remove(0, 1);
            // Drops the surrounding braces. A match from the pattern built by GetFullRegexString
            // always has both, while a value under two characters makes Remove throw.
            matchedValue = matchedValue.Remove(matchedValue.Length - 1, 1);
            ArrayList splittedMatchedValue = new ArrayList();

            string[] split = matchedValue.Split(new char[] { ':' });
            string s = null;

            /*  1st part is always the identifier, eg. TS
             *  2nd part is always the attribute "if it exists". In order to define that the
             *  first part shuold ALWAYS be an identifier and so on..
             */
            for (int i = 0; i < split.Length; i++)
            {
                s = split[i];
                if (i == 0)
                {
                    // The identifier attribute is ALWAYS first
                    splittedMatchedValue.Add(s);
                }
                else
                    if (i == 1 && Contains(VariableDefinitionType.AttributeIdentifier))
                    {
                        // If it is the second position IT'S IMPORTANT to verify
                        // if the attribute-identifier exists, else add the string
                        // the "s" string is ALREADY added as an identifier-attribute earlier in the for-loop
                        splittedMatchedValue.Add(s);
                    }
                    else if (s.IndexOf("=") == -1)
                    {
                        // If the user has maintained a default value for the xml attribute add it here
                        // if it is the first position, else it is probably on the right-side position
                        // on the start pointer, so {type:pos1=text='somevalue'}, where "s" is pos1
                        splittedMatchedValue.Add(s);
                    }
                    else
                    {
                        // OK, the string contains multi-language xml attribute, or user-defined mapping pair

                        // Here it gets tricky, since the delimiter char (in this case ":")
                        // is also the same as the one defined in IS metadata.
                        // This behaviour is not recommended and is guaranteed not to work. Please
                        // make sure to define a delimiter char that is NOT allowed in IS metadata

                        // Currently i point to attribute name in the pos1=pos2 structure, if pos2 contains the delimiter,
                        // we have to move forward in the split structure and check if the value contains ', since we know
                        // that all attribute values are contained in ' (1st tag)
                        string newstring = s;

                        while (this.FirstUnescapedIndexOf(newstring, '\'') > -1 && this.FirstUnescapedIndexOf(newstring, '\'') == LastUnescapedIndexOf(newstring, '\'') && i + 1 < split.Length)
                        {
                            i++;
                            newstring = newstring + ":" + split[i];
                        }

                        // unescape
                        newstring = this.RemoveEscapeChars(newstring);

                        // Add the old S string PLUS everything after the first split
                        splittedMatchedValue.Add(newstring);
                    }
            }

            return splittedMatchedValue.ToArray(typeof(string)) as string[];
        }

        /// <summary>
        /// Removes the "\'" escape character that is entered in tatics xml
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private string RemoveEscapeChars(string param)
        {
            // The closing character is cut before unescaping and a plain quote is appended after,
            // so a backslash just before the closing quote survives and that quote is never
            // unescaped. Example: text='It\'s' becomes text='It's'. The last character always ends
            // up as a quote, whatever it was.
            param = param.Remove(param.Length - 1, 1);				// Remove last char
            param = param.Replace(@"\'", "'");						// Replace escaped \' chars to '
            param += "'";											// Add ' since last char is still removed
            return param;
        }

        /// <summary>
        /// Returns the first position that contains char 'c'
        /// </summary>
        /// <param name="s"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        private int FirstUnescapedIndexOf(string s, char c)
        {
            int[] positions = AllUnescapedIndexes(s, c);

            if (positions.Length != 0)
                return positions[0];
            // Returns -1 when c never occurs unescaped, including for an empty string.
            return -1;
        }

        /// <summary>
        /// Goes through a string and determine positions that does NOT contain
        /// escape chars preceding a char c
        /// </summary>
        /// <param name="s"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        private int[] AllUnescapedIndexes(string s, char c)
        {
            ArrayList indexes = new ArrayList();
            bool escapedChar = false;

            for (int i = 0; i < s.Length; i++)
            {
                char z = s[i];

                if (c == z && !escapedChar)
                    indexes.Add(i);

                // A backslash escapes only the next character, and an escaping backslash cannot
                // itself be escaped. For the characters a, \, \, ', b the quote at index 3 counts
                // as unescaped. For \, ', x, ' only index 3 is returned.
                if (!escapedChar && z == '\\')
                {
                    escapedChar = true;
                }
                else
                    escapedChar = false;
            }

            return (int[])indexes.ToArray(typeof(int));
        }

        /// <summary>
        /// Returns the last position that contains char 'c'
        /// </summary>
        /// <param name="s"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        private int LastUnescapedIndexOf(string s, char c)
        {
            int[] positions = AllUnescapedIndexes(s, c);

            if (positions.Length != 0)
                return positions[positions.Length - 1];
            return -1;
        }
    }
}
