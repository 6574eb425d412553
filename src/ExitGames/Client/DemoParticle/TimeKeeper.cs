/*
 * Rate-limits periodic work by timing with Environment.TickCount. ShouldExecute turns true once
 * more than Interval milliseconds have passed since construction or the last Reset, or once it is
 * set to true. IsEnabled false suppresses it, and Reset restarts the interval and clears that
 * request.
 */
using System;

namespace ExitGames.Client.DemoParticle
{
    public class TimeKeeper
    {
        public TimeKeeper(int interval)
        {
            this.IsEnabled = true;
            this.Interval = interval;
        }

        public int Interval { get; set; }

        public bool IsEnabled { get; set; }

        public bool ShouldExecute
        {
            get
            {
                return this.IsEnabled && (this.shouldExecute || Environment.TickCount - this.lastExecutionTime > this.Interval);
            }
            set
            {
                this.shouldExecute = value;
            }
        }

        private bool shouldExecute;

        private int lastExecutionTime = Environment.TickCount;

        public void Reset()
        {
            this.shouldExecute = false;
            this.lastExecutionTime = Environment.TickCount;
        }
    }
}
