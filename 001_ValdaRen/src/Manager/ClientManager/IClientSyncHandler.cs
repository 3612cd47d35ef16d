/*
 * Generic contract that merges completion percentages between two values of the same type.
 */
namespace ValdaRen.Manager.ClientManager
{
    public interface IClientSyncHandler<T>
    {
        void MergeLocalCompletionPercentage(T obj1, T obj2);
    }
}
