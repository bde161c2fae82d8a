/*
 * Holds a snapshot of a service: name, status, up-since ticks, a service time and a current time.
 * The constructor stamps both times with DateTime.Now.Ticks, so GetOffBy is about zero until
 * SetTime changes time. Equality and hash code use the name alone, so two snapshots of one service
 * compare equal whatever their status.
 */
using System;

namespace Rocket.Prinefen.API.Models
{
    public class ServiceInfos
    {
        private long upsince;
        private long serviceTime;
        private long time;
        private string name;
        private int status;

        protected ServiceInfos() { }

        public ServiceInfos(string name, long upsince, int status)
        {
            this.name = name;
            this.upsince = upsince;
            this.status = status;
            // When upsince is 0, serviceTime is 0 too, and GetOffBy then returns the full tick
            // count of time.
            serviceTime = upsince == 0 ? 0 : DateTime.Now.Ticks;
            time = DateTime.Now.Ticks;
        }

        public long GetUpSince()
        {
            return upsince;
        }

        public long GetServiceTime()
        {
            return serviceTime;
        }

        public long GetOffBy()
        {
            return time - serviceTime;
        }

        public string GetName()
        {
            return name;
        }

        public int GetStatus()
        {
            return status;
        }

        public void SetTime(long time)
        {
            this.time = time;
        }

        public long GetTime()
        {
            return time;
        }

        public override int GetHashCode()
        {
            // The name is null after the protected constructor, and calling GetHashCode or Equals
            // with a null name throws NullReferenceException.
            return name.GetHashCode();
        }

        public override bool Equals(object o)
        {
            if (o is ServiceInfos)
            {
                return name.Equals(((ServiceInfos)o).name);
            }
            return false;
        }

        public override String ToString()
        {
            // new DateTime and new TimeSpan read these longs as ticks. A negative off-by gives a
            // negative TimeSpan, while a tick value outside the DateTime range throws.
            return name + "[" + status + "]: up since " + new DateTime(upsince) + ", current=" + new DateTime(serviceTime) + " (off by " + new TimeSpan(GetOffBy()) + ")";
        }
    }
}
