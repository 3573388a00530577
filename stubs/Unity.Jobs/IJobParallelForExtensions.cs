// Stand-in for Unity.Jobs.IJobParallelForExtensions (scheduling): every index runs in order when scheduled.
namespace Unity.Jobs
{
    public static class IJobParallelForExtensions
    {
        // dependsOn has already finished, because every job finishes inside Schedule
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
                jobData.Execute(i);
            return new JobHandle();
        }
    }
}
