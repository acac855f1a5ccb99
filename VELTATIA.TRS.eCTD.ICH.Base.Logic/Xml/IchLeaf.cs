/*
 * Adds ICH novel-excipient checking to a leaf element. A leaf in the m3-2-a-3-excipients folder
 * names its excipient in the href segment after the "32a3-excip-" prefix. For a delete leaf
 * without such an href, the name comes from the leaf its lifecycle element points to. A name not
 * found among the regional agent's novel excipients logs a warning and fails the check.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base.Xml;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.ICH.Base.Interface.Xml;
using Unity;
using IProperty = VELTATIA.TRS.eCTD.Core.Interface.IProperty;
using ILogger = VELTATIA.TRS.eCTD.Core.Interface.ILogger;
using IRegional = VELTATIA.TRS.eCTD.Core.Interface.Agents.IRegional;
using IIchRegional = VELTATIA.TRS.eCTD.ICH.Base.Interface.Agents.IRegional;
using Path = VELTATIA.TRS.Common.Win.IO.Path;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic.Xml
{
    public class IchLeaf : LeafElement, IIchLeaf
    {
        private IIchRegional _regional;
        [Dependency]
        public Func<IMetadataVariable> CreateMetadataVariable { get; set; }

        [Dependency]
        public Func<string, string, IProperty> CreateProperty { get; set; }

        [Dependency]
        public Func<IXmlElement, ILeafElement> CreateIchLeafElement { get; set; }
        public IchLeaf(IXmlElement element)
            : base(element)
        {
            // The owning document is cast to the ICH regional interface; a document of another
            // type throws here.
            _regional = (IIchRegional)XmlElement.Document;
        }

        public virtual IProperty GetNovelExcipient()
        {
            if (!StringHelper.IsNullOrEmpty(HRef, true))
            {
                var m3NoExcipient = "m3/32-body-data/32a-app/32a3-excip-";
                var index = HRef.IndexOf(m3NoExcipient, StringComparison.Ordinal);
                if (index >= 0)
                {
                    // Example: href "m3/32-body-data/32a-app/32a3-excip-abc/f.pdf" gives
                    // "abc/f.pdf". Splitting on directory separators leaves "abc" as the property
                    // value.
                    var name = HRef.Substring(index + m3NoExcipient.Length);
                    name = name.Split(Path.DirectorySeparatorChars)[0];
                    return CreateProperty(CreateMetadataVariable().NovelExcipient, name);
                }
            }
            return null;
        }

        public override bool Validate(IRegional regional, ILogger logger)
        {
            bool isValid = true;

            // Both checks always run, so the base validation still logs its messages when the
            // excipient check fails.
            if (!ValidateNovelExcipient(regional, logger)) isValid = false;
            if (!base.Validate(regional, logger)) isValid = false;

            return isValid;
        }


        public virtual bool ValidateNovelExcipient(IRegional regional, ILogger logger)
        {
            IIchRegional ichRegionalSubmission = regional as IIchRegional;

            // Leaves outside the excipients folder pass without further checks.
            if (!StringHelper.Equals(((IFolderNode)this.XmlFolder).Name, "m3-2-a-3-excipients", true, true, true)) return true;
            var novelExcipient = GetNovelExcipient();
            var name = string.Empty;
            if (novelExcipient != null)
            {
                name = novelExcipient.Value;
            }
            else if (StringHelper.Equals(base.XmlElement.GetAttribute(AttributeName.Operation), "delete", true, true, true))
            {
                // When a delete leaf yields no name from its own href, the name is read from the
                // leaf returned by the lifecycle lookup.
                var xmlIndex = base.XmlElement.Document as IIchIndexXmlDocument;
                if (xmlIndex != null)
                {
                    var lifeCycleElement = xmlIndex.GetLifeCycleElement(this.XmlElement);
                    if (lifeCycleElement != null)
                    {
                        var leafElement = CreateIchLeafElement(lifeCycleElement) as IIchLeaf;
                        novelExcipient = leafElement.GetNovelExcipient();
                        if (novelExcipient != null)
                        {
                            name = novelExcipient.Value;
                        }
                    }
                }
            }
            // An empty name, such as from an href without the excipient prefix, passes.
            if (!StringHelper.IsNullOrEmpty(name, true))
            {
                foreach (var n in ichRegionalSubmission.NovelExcipients)
                {
                    if (StringHelper.Equals(name, n.Name, true, true, true)) return true;
                }
                if (logger != null) logger.Warn("NovelExcipient.NotExist", this.Id, name);
                return false;
            }
            return true;
        }

        public override bool Validate(ILogger logger, ISubmissionBase submission)
        {
            // The excipient result is not combined here. Only its warning reaches the logger, and
            // the base result is returned.
            this.ValidateNovelExcipient(_regional, logger);
            return base.Validate(logger, submission);
        }

        public virtual string XmlLang
        {
            get
            {
                return this.XmlElement?.GetAttribute(AttributeName.xmllang);
            }
        }
    }

}
