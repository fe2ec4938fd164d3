/*
 * A platform factory creates disposable job handlers, to which processes are added by id.
 */
namespace CALREFEN.Toolkit.Application
{
    using System;

    public interface IApplicationPlatformSpecifics
    {
        IJobHandler CreateJobHandler();
    }

    public interface IJobHandler : IDisposable
    {
        bool AddProcess(int processId);
    }
}
