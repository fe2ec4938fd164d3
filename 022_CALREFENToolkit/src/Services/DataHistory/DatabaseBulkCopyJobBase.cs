/*
 * Collects measurement results into concurrent bags, one bag per kind of result, until a subclass
 * writes them out in one batch. Each AddResult overload refuses items once saving has begun. It
 * then files the item by kind, raises Count, adds a per-item estimate to Cost and calls the
 * matching OnAdded hook. Callers poll IsReadyForPersistance, which by default turns true once
 * Count reaches CountLimit, and then call SaveToDatabase. That call closes the job to new items
 * for good and runs the subclass's OnSaveToDatabase.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using CALREFEN.Common.Logging;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Services.DataHistory
{
    public abstract class DatabaseBulkCopyJobBase
    {
        public ConcurrentBag<IDoubleResult>  ScalarResults { get; } = new ConcurrentBag<IDoubleResult>();
        public ConcurrentBag<IComplexResult> ComplexResults { get; } = new ConcurrentBag<IComplexResult>();
        public ConcurrentBag<IStringResult>  StringResults { get; } = new ConcurrentBag<IStringResult>();
        public ConcurrentBag<IDoubleStatisticResult>  StatisticResults { get; } = new ConcurrentBag<IDoubleStatisticResult>();
        public ConcurrentBag<ISpectrumResult> SpectrumResults { get; } = new ConcurrentBag<ISpectrumResult>();
        public ConcurrentBag<ISpectrumArrayResult> RawSpectrumResults { get; } = new ConcurrentBag<ISpectrumArrayResult>();
        public string ConnectionString { get; }
        /// <summary>
        /// Only ever assigned false, by SaveToDatabase, and the setter is private, so a job that
        /// has started saving never accepts items again.
        /// </summary>
        public bool CanTakeItems { get; private set; } = true;
        public bool IsReadyForPersistance => CheckContainerShouldBePersisted();
        /// <summary>
        /// With the default of 1000 the job reports ready on the thousandth added item; subclasses
        /// can change the rule by overriding CheckContainerShouldBePersisted.
        /// </summary>
        public long CountLimit { get; set; } = 1000;
        public TimeSpan TimeNeeded { get;private set; }
        public long Count { get; set; }
        /// <summary>
        /// Sums GetCost over all added items, e.g. two scalars and one 1024-value spectrum give 300
        /// + 300 + 16684 = 17284.
        /// </summary>
        public int Cost { get; set; }

        public string DatabaseServiceName { get; set; }

        protected DatabaseBulkCopyJobBase(string connectionString, string databaseServiceName)
        {
            ConnectionString = connectionString;
            DatabaseServiceName = databaseServiceName;
        }

        public void AddResult(ISpectrumResult spectrumResult)
        {
            if (!CanTakeItems)
                throw new InvalidOperationException("Adding results after starting the the save operation is not allowed");
            SpectrumResults.Add(spectrumResult);
            Count++;
            Cost += GetCost(spectrumResult);

            OnAdded(spectrumResult);

            // Checked again after the hook, so a save started during OnAdded surfaces as an
            // exception; by then the item is already stored and counted.
            if (!CanTakeItems)
                throw new InvalidOperationException("Adding results after starting the the save operation is not allowed");
        }


        /// <summary>
        /// Called after a spectrumResult is added.
        /// </summary>
        protected virtual void OnAdded(ISpectrumResult spectrumResult)
        {

        }


        /// <summary>
        /// Items are added one at a time, so if one throws, the items before it stay in the job and
        /// the rest are not added.
        /// </summary>
        public void AddResults(System.Collections.Generic.IList<ISpectrumResult> spectrumResults)
        {
            foreach (ISpectrumResult spectrumResult in spectrumResults)
            {
                AddResult(spectrumResult);
            }
        }

        public void AddResult(IDoubleResult doubleResult)
        {
            if (!CanTakeItems)
                throw new InvalidOperationException("Adding results after starting the the save operation is not allowed");
            
            // Statistic results arrive through the double overload but are routed to
            // StatisticResults; every other double goes to ScalarResults, and both branches are
            // costed through GetCost.
            IDoubleStatisticResult statisticResult = doubleResult as IDoubleStatisticResult;
            if (statisticResult!=null)
            {
                StatisticResults.Add(statisticResult);
                Cost += GetCost(statisticResult);
            }
            else
            {
                ScalarResults.Add(doubleResult);
                Cost += GetCost(doubleResult);
            }

            Count++;

            OnAdded(doubleResult);

            if (!CanTakeItems)
                throw new InvalidOperationException("Adding results after starting the the save operation is not allowed");
        }


        /// <summary>
        /// Called after a doubleResult is added.
        /// </summary>
        protected virtual void OnAdded(IDoubleResult doubleResult)
        {

        }

        public void AddResults(System.Collections.Generic.IList<IDoubleResult> doubleResults)
        {
            foreach (IDoubleResult doubleResult in doubleResults)
            {
                AddResult(doubleResult);
            }
        }

        public void AddResult(IComplexResult complexResult)
        {
            if (!CanTakeItems)
                throw new InvalidOperationException("Adding results after starting the the save operation is not allowed");
            ComplexResults.Add(complexResult);
            Cost += GetCost(complexResult);
            Count++;

            OnAdded(complexResult);

            if (!CanTakeItems)
                throw new InvalidOperationException("Adding results after starting the the save operation is not allowed");
        }


        /// <summary>
        /// Called after a complexResult is added.
        /// </summary>
        protected virtual void OnAdded(IComplexResult complexResult)
        {

        }

        /// <summary>
        /// Called per item to approximate the cost to insert it in a database. Used by threshold SplitByCostThreshold.
        /// </summary>
        protected virtual int GetCost(IDoubleResult mappedDoubleResult)
        {
            return 300;
        }

        /// <summary>
        /// Called per item to approximate the cost to insert it in a database. Used by threshold SplitByCostThreshold.
        /// </summary>
        protected virtual int GetCost(IComplexResult mappedComplexResult)
        {
            return 300;
        }

        /// <summary>
        /// Called per item to approximate the cost to insert it in a database. Used by threshold SplitByCostThreshold.
        /// </summary>
        protected virtual int GetCost(ISpectrumResult spectrumResult)
        {
            // Cost grows with spectrum length, 16 per value on top of the 300 base a scalar costs,
            // so 1024 values give 1024 × 16 + 300 = 16684.
            return spectrumResult.Value.Length * 16 + 300;
        }

        public bool SaveToDatabase()
        {
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                // The job is closed before the subclass runs, so any AddResult arriving during or
                // after the write throws instead of changing the bags being copied.
                CanTakeItems = false;
                OnSaveToDatabase();
                // TimeNeeded is only updated when OnSaveToDatabase returns normally.
                TimeNeeded = stopwatch.Elapsed;
                // The method never returns false: failures are logged under the service name and
                // rethrown to the caller.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(DatabaseServiceName, "Exception while copying to the database: " + ex);
                throw;
            }
        }

        protected abstract void OnSaveToDatabase();

        protected virtual bool CheckContainerShouldBePersisted()
        {
            return Count>=CountLimit;
        }
    }
}
