namespace VELTATIA.TRS.Common.Data.Interface
{
    /// <summary> An object that takes over the state of a sibling of the same kind. </summary>
    public interface IUpdatable<T>
    {
        void UpdateWith(T sibling);
        int InternalGetHashCode();
    }
}
