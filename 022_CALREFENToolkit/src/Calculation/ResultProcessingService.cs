/*
 * Routes incoming results for each process controller through an optional evaluation service and
 * an optional calculation service, keyed by controller name in Services. Product change events
 * from the event manager create or tear down the pair for a controller. Measurement group starts
 * and ResultsAvailable feed results in. Each result that passes evaluation (every result when
 * there is no evaluation service) is added to the shared result buffer and then started on the
 * calculation service. Outputs of that service come back through
 * OnCalculationServiceResultAvailable and run through the same evaluate-then-calculate loop.
 * AddRemoveProductLock guards every access to Services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Logging;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
   /// <summary>
   /// Service that handles calculation and evaluation of results. The results are calculated based on calculation and
   /// evaluation descriptions. Results are then added to result buffer.
   /// 
   /// Note: Change event manager using EventManager property to change event manager, but only if all participants
   ///       are using the default event manager. Otherwise try setting event manager directly on each participant.
   /// </summary>
   public class ResultProcessingService
   {
      private readonly ICalculationProvider _calculationProvider;
      private readonly IResultFactory _resultFactory;
      /// <summary>
      /// Only assigned through the EventManager property; it stays null until then, and calculated
      /// outputs are ignored while it is null.
      /// </summary>
      private IEventManager _eventManager;

      public static string LoggingCategory => "ResultProcessingService";

      /// <summary>
      /// One buffer is shared by every controller's calculation service and filled by Evaluate with
      /// each accepted result.
      /// </summary>
      protected ICalculationResultBuffer CalculationResultBuffer;
      protected object AddRemoveProductLock = new object();

      /// <summary>
      /// Maps a process controller name to its service pair; an entry exists exactly while a
      /// product is loaded for that controller.
      /// </summary>
      protected readonly Dictionary<string, ResultProcessingServiceBag> Services =
                  new Dictionary<string, ResultProcessingServiceBag>();

      public ResultProcessingService( ICalculationProvider calculationProvider, IResultFactory resultFactory )
      {
         _calculationProvider = calculationProvider;
         _resultFactory = resultFactory;

         // The virtual CreateResultBuffer runs before a derived constructor's body, so an override
         // must not rely on fields that constructor sets.
         CalculationResultBuffer = CreateResultBuffer();
      }

      public IEventManager EventManager
      {
         get => _eventManager;
         set => SetEventManager( value );
      }

      /// <summary>
      /// The old manager's handlers are detached and the service unregistered before the new
      /// manager is attached, so events from a replaced manager no longer reach this service.
      /// </summary>
      protected virtual void SetEventManager( IEventManager eventManager )
      {
         if (_eventManager != null)
         {
            _eventManager.ProductChanged -= OnEventManagerProductChanged;
            _eventManager.MeasurementGroupStarted -= OnEventManagerMeasurementCycleStarted;

            _eventManager.Unregister( this );
         }

         _eventManager = eventManager;
         _eventManager.Register( this );

         EventManager.ProductChanged += OnEventManagerProductChanged;
         EventManager.MeasurementGroupStarted += OnEventManagerMeasurementCycleStarted;
      }

      private void OnEventManagerMeasurementCycleStarted( object sender, ProcessControllerMeasurementGroupEventArgs args )
      {
         // A controller with no loaded product or no calculation service yields null, and nothing
         // is forwarded.
         var results = GetCalculationService( args.ProcessControllerName )?.NewGroupStarted( args.GroupInfo, args.CycleId );
         if (results != null)
         {
            ResultsAvailable( args.ProcessControllerName, results.ToList() );
         }
      }

      /// <summary>
      /// Evaluates and buffers the results, starts calculations on the accepted ones, then raises
      /// EvaluatedResultAvailable with the evaluated cluster, even if that cluster is empty.
      /// </summary>
      public void ResultsAvailable( string processControllerName, List<IResult> results )
      {
         var evaluatedResult = Evaluate( results, processControllerName );
         // Only accepted results are calculated, so a result rejected by evaluation never reaches
         // the calculation service.
         Calculate( evaluatedResult.Results, processControllerName );

         var args = new EvaluatedResultAvailableEventArgs( processControllerName, evaluatedResult );

         EvaluatedResultAvailable?.Invoke( this, args );
      }

      private void OnEventManagerProductChanged( object sender, ProductChangeEventArgs args )
      {
         if (args == null)
         {
            return;
         }

         // A change to a null product means the controller's product is unloaded.
         if (args.Product == null)
         {
            RemoveProduct( args.ProcessControllerName );
         }
         else
         {
            AddProduct( args.ProcessControllerName, args.Product );
         }
      }

      protected virtual ICalculationResultBuffer CreateResultBuffer() => new SimpleCalculationResultBuffer();

      private void AddProduct( string processControllerName, IProductDefinition productDefinition )
      {
         // C# locks are reentrant for the owning thread, so the nested RemoveProduct call inside
         // this lock does not deadlock.
         lock (AddRemoveProductLock)
         {
            if (productDefinition == null) throw new ArgumentNullException( nameof( productDefinition ) );
            if (string.IsNullOrWhiteSpace( productDefinition.Description.Name )) throw new ArgumentException( "Product name not set" );

            // Recreates the buffer in case a CreateResultBuffer override returned null during
            // construction.
            if (CalculationResultBuffer == null) CalculationResultBuffer = CreateResultBuffer();

            Logger.Information( LoggingCategory, "Loading product \"" + productDefinition.Description.Name + "\" for process controller \"" + processControllerName + "\"" );

            // Unloads any previous product for this controller first, so Services.Add below never
            // meets a duplicate key.
            RemoveProduct( processControllerName );

            ICalculationService calculationService = null;
            IEvaluationService evaluationService = null;

            // A service is only created when there are descriptions for it; otherwise the bag
            // holds null, and evaluation then accepts everything and calculation is skipped.
            if (productDefinition.Current.CalculationSetting.CalculationDescriptions.Count > 0)
            {
               calculationService = CreateCalculationService( _calculationProvider,
                                                              productDefinition.Current.CalculationSetting.CalculationDescriptions,
                                                              _resultFactory );
               // Handlers are attached here and detached in RemoveProduct before DeInit.
               calculationService.ResultAvailable += OnCalculationServiceResultAvailable;
               calculationService.CalculationCalculated += OnCalculationServiceCalculationCalculated;

               calculationService.Init();
            }

            if (productDefinition.Current.EvaluationSetting.EvaluationDescriptions.Count > 0)
            {
               evaluationService = CreateEvaluationService( productDefinition.Current.EvaluationSetting.EvaluationDescriptions );
               evaluationService.Init();
            }

            // The bag is stored even when both services are null, which still counts as a loaded
            // product.
            Services.Add( processControllerName, new ResultProcessingServiceBag( calculationService, evaluationService ) );
         }
      }

      /// <summary>
      /// Re-raises the calculation service's event unchanged, with that service as sender.
      /// </summary>
      private void OnCalculationServiceCalculationCalculated( object sender,
                                                              ICalculation calculation,
                                                              ResultCollection inputs,
                                                              ResultCollection outputs ) =>
                  CalculationCalculated?.Invoke( sender, calculation, inputs, outputs );

      /// <summary>
      /// Every calculation service created here reads and writes the shared
      /// CalculationResultBuffer.
      /// </summary>
      protected virtual ICalculationService CreateCalculationService( ICalculationProvider calculationProvider,
                                                                      CalculationDescriptionCollection calculationDescriptions,
                                                                      IResultFactory resultFactory ) => 
                     new CalculationService( _calculationProvider, CalculationResultBuffer, calculationDescriptions, _resultFactory, false );

      protected virtual IEvaluationService CreateEvaluationService( EvaluationDescriptionCollection evaluationDescriptions ) => 
                  new EvaluationService( evaluationDescriptions );

      /// <summary>
      /// Does nothing for a controller without a loaded product.
      /// </summary>
      public void RemoveProduct( string processControllerName )
      {
         lock (AddRemoveProductLock)
         {
            Services.TryGetValue( processControllerName, out var serviceBag );

            if (serviceBag == null)
            {
               return;
            }

            Logger.Information( LoggingCategory, "Unloading current product for process controller \"" + processControllerName + "\"" );

            var calculationService = Services[processControllerName].CalculationService;

            // Handlers are removed before DeInit, so this calculation service can no longer feed
            // results back into the loop once unloaded.
            if (calculationService != null)
            {
               calculationService.ResultAvailable -= OnCalculationServiceResultAvailable;
               calculationService.CalculationCalculated -= OnCalculationServiceCalculationCalculated;
               calculationService.DeInit();
            }

            Services.Remove( processControllerName );
         }
      }

      /// <summary>
      /// Null input gives an empty cluster and null items are skipped. Each result the controller's
      /// evaluation service accepts is kept and also added to the shared buffer.
      /// </summary>
      private ResultCluster Evaluate( IEnumerable<IResult> input, string processControllerName )
      {
         var evaluatedResults = new ResultCluster();

         if (input == null)
         {
            return evaluatedResults;
         }

         foreach (var result in input)
         {
            if (result == null)
            {
               continue;
            }

            // With no product loaded for a controller, or a blank name, GetEvaluationService
            // returns null and the ?? true accepts the result.
            if (GetEvaluationService( processControllerName )?.Evaluate( result ) ?? true)
            {
               evaluatedResults.Add( result );
               CalculationResultBuffer.AddResult( result );
            }
         }

         return evaluatedResults;
      }

      /// <summary>
      /// Does nothing when there is no calculation service for the controller, which includes a
      /// null or blank name.
      /// </summary>
      private void Calculate( IEnumerable<IResult> input, string processControllerName )
      {
         if (input == null)
         {
            return;
         }

         var calculationService = GetCalculationService( processControllerName );
         if (calculationService == null)
         {
            return;
         }

         foreach (var result in input)
         {
            if (result == null)
            {
               continue;
            }

            calculationService.StartCalculate( result );
         }
      }

      /// <summary>
      /// A blank name returns null before the lock is taken.
      /// </summary>
      private IEvaluationService GetEvaluationService( string product )
      {
         if (string.IsNullOrWhiteSpace( product ))
         {
            return null;
         }

         lock (AddRemoveProductLock)
         {
            if (Services.ContainsKey( product ))
            {
               return Services[product].EvaluationService;
            }
         }

         return null;
      }

      private ICalculationService GetCalculationService( string product )
      {
         if (string.IsNullOrWhiteSpace( product ))
         {
            return null;
         }

         lock (AddRemoveProductLock)
         {
            if (Services.ContainsKey( product ))
            {
               return Services[product].CalculationService;
            }
         }

         return null;
      }

      /// <summary>
      /// The owning controller is found by a reverse lookup over Services. If the sending service
      /// has already been removed, the name is null: Evaluate then accepts and buffers every
      /// result, and Calculate skips them. Unlike ResultsAvailable, this path raises no
      /// EvaluatedResultAvailable.
      /// </summary>
      private void OnCalculationServiceResultAvailable( object sender, ResultCollection results )
      {
         // Nothing is done before an event manager is set, or for null or empty result sets.
         if (_eventManager == null ||
             results == null ||
             results.Count == 0)
         {
            return;
         }

         // The sender is the calculation service whose ResultAvailable handler was attached in
         // AddProduct.
         var service = (ICalculationService)sender;

         string processControllerName;
         lock (AddRemoveProductLock)
         {
            processControllerName = Services.Where( x => x.Value.CalculationService == service ).Select( x => x.Key ).FirstOrDefault();
         }

         var evaluatedResult = Evaluate( results, processControllerName );
         Calculate( evaluatedResult.Results, processControllerName );
		}

	   public event EvaluatedResultAvailableEventHandler EvaluatedResultAvailable;
      public event CalculationCalculatedEventHandler CalculationCalculated;

		/// <summary>
		/// Clear result buffer (used for testing)
		/// </summary>
		public void ClearResultBuffer()
      {
         CalculationResultBuffer.Clear();
      }

      /// <summary>
      /// Holds one controller's services; either may be null when the product has no descriptions
      /// for it.
      /// </summary>
      protected class ResultProcessingServiceBag
      {
         public ResultProcessingServiceBag( ICalculationService calculationService, IEvaluationService evaluationService )
         {
            CalculationService = calculationService;
            EvaluationService = evaluationService;
         }

         public ICalculationService CalculationService { get; }

         public IEvaluationService EvaluationService { get; }
      }
   }
}
