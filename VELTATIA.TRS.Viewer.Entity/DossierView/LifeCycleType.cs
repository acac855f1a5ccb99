/*
 * Life cycle kinds with explicit values; Reactive (3) and REACTIVE (6) are different values.
 */
namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public enum LifeCycleType
    {
        OneToOne = 0,
        OneToMany = 1,
        ManytoOne = 2,
        Reactive = 3,
        DELETEANDREPLACE = 4,
        DELETE = 5,
        REACTIVE = 6
    }
}
