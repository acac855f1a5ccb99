/*
 * Contract for a view that exposes the chosen driver, volume and document type, raises
 * DocumentTypeChanged, and holds a replaceable list of attribute names.
 */
using System;

namespace VELTATIA.TRS.Common.Core.Interface.Attribute
{
    public interface IAttributeMappingView
    {

        event EventHandler DocumentTypeChanged;

        string SelectedDriver
        {
            get;
        }

        string SelectedVolume
        {
            get;
        }

        string SelectedDocumentType
        {
            get;
        }

        string[] Attributes
        {
            get;
            set;
        }
    }
}
