/*
 * Registers the base copy-file behaviour unchanged under the name "Handler".
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling;

public class Handler : AbstractCopyFile
{
    public override string RegistrationName => "Handler";
}
