// Stand-in for the maker's pooled Windows-service job host: Start() starts the job, Poll() runs one batch on a pool of workers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenlalio.CommonLibrary.Helpers;

namespace Fenlalio.CommonLibrary.WindowsServicesBase.Jobs
{
    public abstract class SelfMonitoringPooledAgentJob<T>
    {
        public string QueryName { get; set; }
        public int MaximumNumberOfItems { get; set; }

        public void Start()
        {
            StartJob();
            InitialRecoverItems();
        }

        /// <summary>
        /// Runs every item of one batch on the pool, logs an item's failure without stopping the
        /// others, and returns how many items were taken.
        /// </summary>
        public int Poll()
        {
            var items = GetNextItems(MaximumNumberOfItems);
            Parallel.ForEach(items, item =>
            {
                try
                {
                    ExecuteItem(item);
                }
                catch (Exception ex)
                {
                    LogHelper.Instance.Error(ex);
                }
            });
            RecoverItems();
            return items.Count;
        }

        protected virtual void StartJob() { }
        protected abstract void RecoverItems();
        protected abstract void InitialRecoverItems();
        protected abstract IList<T> GetNextItems(int maximumNumberOfItems);
        protected abstract void ExecuteItem(T item);
    }
}
