/*
 * Base type for scheduled work: a Guid identity plus virtual OnPeriod and Run hooks that do
 * nothing until a subclass overrides them.
 */
using System;

namespace DCPServerService
{

    public class ScheduledTask
    {
        public ScheduledTask(Guid id)
        {
            Id = id;
        }
        public Guid Id { get; protected set; }

        public virtual void OnPeriod(DateTime dateTimeUtc, TimeSpan reportTimeWindow)
        {
        }

        public virtual void Run()
        {
        }
    }
}
