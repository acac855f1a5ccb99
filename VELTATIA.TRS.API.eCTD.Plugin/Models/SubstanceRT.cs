/*
 * A substance metadata record with a flag named askUser.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models;

public class SubstanceRT
{
    public SubstanceMD SubstanceMD { get; set; }

    public bool askUser { get; set; }
}
