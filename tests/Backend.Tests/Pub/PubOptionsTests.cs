/*
 * Round-trips publication options through their XML text. A PubOptions is resolved from a Unity
 * container, filled, written with GetOptionsXml and read into a fresh instance with
 * InitializeOptions. Unreadable or null input to InitializeOptions leaves values already set in
 * place. The last case drives FileProperties.SetDmsProperties against fake repository, service
 * helper and variable evaluator, and captures the attribute list passed to ObjectSaveAttrChanges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Xunit;
using static Backend.Tests.Dms.FileBaseCacheTests;

namespace Backend.Tests.Pub
{
    /// <summary>
    /// A publication's options are stored as XML in its row and read back when it is opened or
    /// listed.
    /// </summary>
    public class PubOptionsTests
    {
        /// <summary>
        /// PubOptions is resolved rather than constructed so its module ranges can be built; Unity
        /// cannot create an interface such as IModuleRange without the registration.
        /// </summary>
        private static PubOptions Create()
        {
            var container = new UnityContainer();
            container.RegisterType<IModuleRange, ModuleRange>();
            return container.Resolve<PubOptions>();
        }

        [Fact]
        public void OptionsWrittenAsXml_AreReadBackWithTheirValuesListsAndModuleRanges()
        {
            PubOptions options = Create();
            options.Region = "EU";
            options.DTDVersion = "3.0.4";
            options.OutputType = OutputType.Hybrid;
            options.BookmarkOptions = BookmarkOptions.Both;
            options.Threshold = 7;
            options.AutoCreateTOC = true;
            options.TablePDFProperties["Title"] = "{PN}";
            ((ModuleRangeCollection)options.ModuleRanges).GetModuleRange(3).UseAll = true;

            // Reading into a second instance rather than the writer shows the values come from the
            // XML alone.
            PubOptions read = Create();
            read.InitializeOptions(options.GetOptionsXml());

            Assert.Equal("EU", read.Region);
            Assert.Equal("3.0.4", read.DTDVersion);
            Assert.Equal(OutputType.Hybrid, read.OutputType);
            Assert.Equal(7, read.Threshold);
            Assert.True(read.AutoCreateTOC);
            Assert.Equal("{PN}", read.GetPropertyList(PropertyType.PDF)["Title"]);
            Assert.True(((ModuleRangeCollection)read.ModuleRanges).GetModuleRange(3).UseAll);
            // Module range 2 was never touched, yet it still reports its modules as 2,3,4,5 after
            // the round trip.
            Assert.Equal("2,3,4,5", ((ModuleRangeCollection)read.ModuleRanges).GetModuleRange(2).GetUseModules());
        }

        [Fact]
        public void AnUnreadableOption_KeepsItsValue_AndEmptyTextChangesNothing()
        {
            PubOptions read = Create();
            read.Threshold = 4;
            // The text many does not parse as a number, so Threshold keeps 4, while Region in the
            // same XML is still applied; one bad element does not stop the rest.
            read.InitializeOptions("<PubOptions><Threshold>many</Threshold><Region>US</Region></PubOptions>");
            Assert.Equal(4, read.Threshold);
            Assert.Equal("US", read.Region);

            // Null text raises no exception and leaves Region as the previous call set it.
            read.InitializeOptions(null);
            Assert.Equal("US", read.Region);
        }

        // A table's DMS property is written as the value of the stored file's attribute that has
        // its name (here in lower case); the attribute keeps its name.
        [Fact]
        public void ATablesDmsPropertyIsSavedAsTheValueOfTheFilesAttributeOfThatName()
        {
            var title = new DmsAttribute { AttributeType = new AttributeType { Name = "title" }, Values = new List<object> { "old" } };
            IList<DmsAttributeInfo> saved = null;
            // The fake answers by method name: FileGetAttributes returns the single existing
            // attribute, ObjectSaveAttrChanges stores its second argument in saved, and any other
            // call gets null.
            var repository = Fake<IDmsMetaRepository>.Create((method, args) => method.Name switch
            {
                "FileGetAttributes" => new List<DmsAttribute> { title },
                "ObjectSaveAttrChanges" => saved = (IList<DmsAttributeInfo>)args[1],
                _ => null
            });
            var container = new UnityContainer();
            // The service helper hands out the fake repository whatever it is asked for.
            container.RegisterInstance(Fake<IServiceHelper>.Create((method, args) => repository));
            // The value names no variable, so its evaluation gives it back as it stands.
            container.RegisterInstance(Fake<IPubVariableEvaluator>.Create((method, args) => args[0]));

            container.Resolve<FileProperties>().SetDmsProperties(new SortedList { ["Title"] = "Table of Contents" }, new DmsFile(), null);

            // Single also proves exactly one attribute change was saved; saved stays null, and the
            // assert fails, if ObjectSaveAttrChanges is never reached.
            Assert.Equal("title", saved.Single().AttributeType.Name);
            Assert.Equal("Table of Contents", saved.Single().Values.Single());
        }
    }
}
