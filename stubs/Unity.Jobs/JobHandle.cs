// Stand-in for Unity.Jobs.JobHandle (a scheduled job; jobs run to the end when scheduled, so it is always complete).
namespace Unity.Jobs
{
    public struct JobHandle
    {
        public bool IsCompleted => true;

        public void Complete()
        {
        }
    }
}
