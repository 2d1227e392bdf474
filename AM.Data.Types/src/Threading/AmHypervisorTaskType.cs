/*
 * Hypervisor operations a task can perform; explicit values 0 to 8 keep each number fixed even if
 * members are reordered.
 */
namespace BraviDor.Data.Threading
{
    public enum AmHypervisorTaskType
    {
        CreateVM = 0,
        DeleteVM = 1,
        StartVM = 2,
        StopVM = 3,
        RestartVM = 4,
        ConfigureVM = 5,
        ResetVM = 6,
        WaitForBoot = 7,
        CreateVMSnapshot = 8
    }
}
