/*
 * Kinds of action, numbered from 0 in declaration order, with None as 0; because the enum is
 * serializable, a member's stored number depends on its position.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum ActionType
    {
        None,
        Web,
        View,
        ExternalGoTo,
        Launch,
        LaunchFile,
        GoTo,
        GoToR,
        DELETE,
        WebURI,
        FullRenditionName,
        Undefined,
        NamedAction,
        GoToPDF,
        LaunchPath,
        Internal,
        External,
        OpenFile
    }
}
