/*
 * Contract for a view that edits a format string and its argument list. It raises events for load,
 * save, reset, adding, renaming, deleting and changes, plus a cancellable ValidateFormat event.
 * Callers push names in through AddRange, Add, Rename and Delete, and ask HasCanceled whether the
 * user backed out.
 */
using System;
using System.ComponentModel;

namespace VELTATIA.TRS.Common.Core.Interface.Attribute
{
    public interface IFormattedAttributesView
    {
        event EventHandler Load;
        event EventHandler Save;
        event EventHandler Reset;
        event EventHandler Adding;
        event EventHandler Renaming;
        event EventHandler Deleting;
        event EventHandler Changed;
        event EventHandler FormatChanged;
        event EventHandler ArgumentsChanged;
        event CancelEventHandler ValidateFormat;

        string Format
        {
            get;
            set;
        }

        string[] Arguments
        {
            get;
            set;
        }

        void AddRange(string[] names);

        void Add(string name);

        void Rename(string name);

        void Delete(string name);

        bool HasCanceled();
    }
}
