/*
 * Manages System.Timers timers; every operation except dispose returns a timer.
 */
using System.Timers;

namespace Galrerio.Clients.Contract
{
    public interface IScheduler
    {
        Timer SetTimer(double interval, ElapsedEventHandler e);

        Timer StopTimer(Timer timer);

        Timer StartTimer(Timer timer);

        Timer ResetTimer(Timer timer);

        void DisposeTimer(Timer timer);
    }
}
