/*
 * Base view model for modal dialogs, built on Caliburn.Micro's Screen. Each instance owns a
 * TaskCompletionSource whose task is exposed as DialogTask. Close or Proceed fills PopupResult and
 * then completes that task, so the code that opened the dialog can await DialogTask and then read
 * the outcome. The constructors take the dialog manager from IoC and, depending on the overload,
 * the event aggregator, the migration or governance configuration, and the parent view model id.
 * The remaining members hold bindable state for busy and loading indicators, popup sizing against
 * the primary screen, and a speech-bubble callout drawn from a geometry string.
 */
using Autofac;
using Caliburn.Micro;
using MahApps.Metro.SimpleChildWindow.Utils;
using Microsoft.Win32.SafeHandles;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    public class DialogBase : Screen, IDisposable
    {
        public ModalPopupResult PopupResult { get; set; }
        /// <summary>
        /// Reads the current source on each access, so after InitializeTaskCompletionSource a new
        /// task is returned; a task obtained earlier stays tied to the old source.
        /// </summary>
        internal Task<int> DialogTask => TaskCompletionSource.Task;
        protected IMigrationBaseFactory MigrationBaseFactory { get; set; }

        public MetroDialogManager.IMetroDialogManager DialogManager { get; set; }

        private bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        private bool hasItems;
        public bool HasItems
        {
            get { return hasItems; }
            set
            {
                hasItems = value;
                NotifyOfPropertyChange(() => HasItems);
            }
        }

        public IEventAggregator EventAggregator { get; set; }

        // Handle to unmanaged resource..
        private readonly SafeHandle _handle = new SafeFileHandle(IntPtr.Zero, true);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag turns repeated calls into no-ops, and the handle is disposed only on
        /// the explicit Dispose path, never from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                // Free any other managed objects here.
                _handle.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// The finalizer passes false, so it only marks the instance as disposed.
        /// </summary>
        ~DialogBase() { Dispose(false); }

        private bool _disposed;
        protected Guid ViewModelId { get; set; }
        public Guid ParentViewModelId { get; set; }
        public MigrationConfigPackage MigrationConfig { get; set; }
        public GovernanceConfigPackage GovernanceConfig { get; set; }
        /// <summary>
        /// Created by the constructor and replaceable through InitializeTaskCompletionSource; Close
        /// and Proceed complete it with 0, so the integer carries no outcome and PopupResult does.
        /// </summary>
        protected TaskCompletionSource<int> TaskCompletionSource;
        private int callOutHeight;
        private int callOutWidth;
        private int callOutTxtblckWidth;
        private int calOutVerticalOffset;
        private Path callOutPathData;
        private string callOutText;
        private string popupTitle;
        private List<ItemExistsCopyBehaviour> itemExistsCopyBehaviours;

        /// <summary>
        /// Builds the SharePoint data provider; because this is a protected, non-readonly field,
        /// derived classes can assign another delegate.
        /// </summary>
        protected Func<SPMigrator.Helper.Common.Connection, string, IMigrationBaseFactory, Services.Contracts.ISPDataProvider> SPContentFactory =
        (connection, siteurl, migrationBaseFactory) => new SPDataProvider(connection, siteurl, migrationBaseFactory);

        /// <summary>
        /// Every other constructor runs this one first, so each dialog gets a fresh ViewModelId, a
        /// pending task, the behaviour list and the dialog manager resolved through IoC.Get.
        /// </summary>
        public DialogBase()
        {
            ViewModelId = Guid.NewGuid();
            TaskCompletionSource = new TaskCompletionSource<int>();
            // Takes every ItemExistsCopyBehaviour value in enum value order, then drops UserAction
            // from the list.
            ItemExistsCopyBehaviours =
                Enum.GetValues(typeof(ItemExistsCopyBehaviour)).Cast<ItemExistsCopyBehaviour>().ToList();
            ItemExistsCopyBehaviours.Remove(ItemExistsCopyBehaviour.UserAction);

            DialogManager = IoC.Get<MetroDialogManager.IMetroDialogManager>();
        }
        /// <summary>
        /// Unlike the overloads below, this one does not subscribe to the aggregator, and it takes
        /// the configuration directly rather than from a factory.
        /// </summary>
        public DialogBase(IEventAggregator eventAggregator, MigrationConfigPackage migrationConfig,
            Guid parentId) : this()
        {
            EventAggregator = eventAggregator;
            MigrationConfig = migrationConfig;
            ParentViewModelId = parentId;
        }
        /// <summary>
        /// Subscribes this dialog to the aggregator, which Close undoes; migrationBaseFactory must
        /// be non-null because its MigrationConfig is read.
        /// </summary>
        public DialogBase(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory) : this()
        {
            EventAggregator = eventAggregator;
            EventAggregator?.Subscribe(this);
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            LoadingMsg = "Please wait this might take several seconds";
        }
        public DialogBase(IMigrationBaseFactory migrationBaseFactory) : this()
        {
            MigrationBaseFactory = migrationBaseFactory;
        }
        /// <summary>
        /// governanceBaseFactory must be non-null; MigrationConfig stays null here unless something
        /// sets it later, for example SetConfig.
        /// </summary>
        public DialogBase(IEventAggregator eventAggregator, SKGovernance.Services.Factory.IGovernanceBaseFactory governanceBaseFactory) : this()
        {
            GovernanceConfig = governanceBaseFactory.GovernanceConfigPackage;
            EventAggregator = eventAggregator;
            EventAggregator?.Subscribe(this);
        }

        public Path CallOutPathData
        {
            get { return callOutPathData; }
            set
            {
                callOutPathData = value;
                NotifyOfPropertyChange(() => CallOutPathData);
            }
        }
        public string CallOutText
        {
            get { return callOutText; }
            set
            {
                callOutText = value;
                NotifyOfPropertyChange(() => CallOutText);
            }
        }
        public string PopupTitle
        {
            get { return popupTitle; }
            set
            {
                popupTitle = value;
                NotifyOfPropertyChange(() => PopupTitle);
            }
        }
        public List<ItemExistsCopyBehaviour> ItemExistsCopyBehaviours
        {
            get => itemExistsCopyBehaviours;
            set
            {
                itemExistsCopyBehaviours = value;
                NotifyOfPropertyChange(() => ItemExistsCopyBehaviours);
            }
        }
        /// <summary>
        /// Shrinks the popup to leave a 200-unit margin on the primary screen and never enlarges
        /// it. Example: a 1366x768 screen with the default 1366x768 popup gives 1166x568, while a
        /// 1920x1080 screen leaves the 768 height unchanged because 880 is not below it.
        /// </summary>
        protected void FetchResolutionsAndSetPopupMeasuremnets()
        {
            int height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            if (height - 200 < PopupHeight)
            {
                PopupHeight = height - 200;
            }

            int width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            if (width - 200 < PopupWidth)
            {
                PopupWidth = width - 200;
            }
        }
        /// <summary>
        /// Use this before showing a dialog again, since the old source is already completed and
        /// Close and Proceed would skip completing it.
        /// </summary>
        public void InitializeTaskCompletionSource()
        {
            TaskCompletionSource = new TaskCompletionSource<int>();
        }
        protected virtual void UnsubscribeEventAggregator()
        {
            // Clearing the reference makes a second Close skip the unsubscribe.
            EventAggregator?.Unsubscribe(this);
            EventAggregator = null;
        }
        /// <summary>
        /// These 768 by 1366 defaults are what FetchResolutionsAndSetPopupMeasuremnets compares
        /// against the screen size.
        /// </summary>
        private double popupHeight = 768;
        private double popupWidth = 1366;

        public double PopupHeight
        {
            get => popupHeight;
            set
            {
                popupHeight = value;
                NotifyOfPropertyChange(() => PopupHeight);
            }
        }
        public double PopupWidth
        {
            get => popupWidth;
            set
            {
                popupWidth = value;
                NotifyOfPropertyChange(() => PopupWidth);
            }
        }

        /// <summary>
        /// Fits the popup to the nearest Grid above the view that Caliburn.Micro locates for this
        /// model, less 30 across and 50 down.
        /// </summary>
        public void SizeChangedToMax()
        {
            Grid sizeChangedControl = TreeHelper.TryFindParent<Grid>(ViewLocator.LocateForModel(this, null, null));
            PopupWidth = sizeChangedControl.ActualWidth - 30;
            PopupHeight = sizeChangedControl.ActualHeight - 50;
        }

        protected void SetConfig()
        {
            // Fallback so that later MigrationConfig.Logger calls have a configuration, with a
            // logger built from its own new Guid.
            if (MigrationConfig == null)
            {
                MigrationConfig = new MigrationConfigPackage { Logger = new SPMigrator.Helper.Logger.SKLogger(Guid.NewGuid()) };
            }
        }
        protected bool isAlreadyPopupOpened = false;

        public int CallOutHeight
        {
            get { return callOutHeight; }
            set
            {
                callOutHeight = value;
                NotifyOfPropertyChange(() => CallOutHeight);
            }
        }
        public int CallOutWidth
        {
            get { return callOutWidth; }
            set
            {
                callOutWidth = value;
                NotifyOfPropertyChange(() => CallOutWidth);
            }
        }
        public int CallOutTxtblckWidth
        {
            get { return callOutTxtblckWidth; }
            set
            {
                callOutTxtblckWidth = value;
                NotifyOfPropertyChange(() => CallOutTxtblckWidth);
            }
        }
        public int CalOutVerticalOffset
        {
            get { return calOutVerticalOffset; }
            set
            {
                calOutVerticalOffset = value;
                NotifyOfPropertyChange(() => CalOutVerticalOffset);
            }
        }

        private bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
            }
        }
        private string loadingMsg;
        public string LoadingMsg
        {
            get => loadingMsg;
            set
            {
                loadingMsg = value;
                NotifyOfPropertyChange(() => LoadingMsg);
            }
        }

        /// <summary>
        /// Builds a speech-bubble outline: a rectangle CallOutTxtblckWidth wide and height-5 tall,
        /// with a 20-wide, 10-deep downward notch centred on the text width. Example: width 200 and
        /// height 50 give text width 180, offSet 80, vertical offset -90 and base 45, so the path
        /// runs (80,45), (90,55), (100,45), (180,45), (180,0), (0,0), (0,45) and back to (80,45).
        /// </summary>
        public void MouseOverCallOut(int width, int height, string callOutText)
        {
            CallOutPathData = new Path();
            CallOutText = callOutText;
            string pathData = "M {0},{1} L{2},{3} L{4},{5} L{6},{7} L{8},0 L0,0 L0,{9} L{10},{11}";
            CallOutWidth = width;
            CallOutHeight = height;
            CallOutTxtblckWidth = width - 20;
            int offSet = CallOutTxtblckWidth / 2 - 10;
            CalOutVerticalOffset = -offSet - 10;
            int verticalOffSet = height - 5;

            CallOutPathData.Data = Geometry.Parse(string.Format(pathData, offSet, verticalOffSet,//M
                offSet + 10, verticalOffSet + 10,//L
                offSet + 20, verticalOffSet,//L
                CallOutTxtblckWidth, verticalOffSet,//L
                CallOutTxtblckWidth, verticalOffSet, //L
                offSet, verticalOffSet)); //L
        }
        protected void ShowHideBusy(bool isbusy)
        {
            // Queues the IsBusy change at Normal priority on the calling thread's dispatcher, so
            // it takes effect when that dispatcher next runs its queue rather than during this
            // call.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => IsBusy = isbusy));
        }
        /// <summary>
        /// PopupResult is set before the task completes, so code awaiting DialogTask reads the
        /// Close result; the status check avoids completing an already finished task, which would
        /// throw.
        /// </summary>
        public virtual void Close()
        {
            try
            {
                UnsubscribeEventAggregator();

                PopupResult = new ModalPopupResult()
                { Result = MetroDialogManager.MetroDialogResult.Close };

                if (TaskCompletionSource.Task.Status != TaskStatus.RanToCompletion)
                    TaskCompletionSource.SetResult(0);
            }
            catch (Exception ex)
            {
                // Errors are logged only when a configuration exists; otherwise they are
                // swallowed.
                MigrationConfig?.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Completes the task the same way Close does, but with an Ok result carrying data and
        /// extraData; the subscription is kept, and logging assumes MigrationConfig is set.
        /// </summary>
        public virtual void Proceed(object data, object extraData = null)
        {
            try
            {
                PopupResult = new ModalPopupResult()
                { Result = MetroDialogManager.MetroDialogResult.Ok, Data = data, ExtraData = extraData };

                if (TaskCompletionSource.Task.Status != TaskStatus.RanToCompletion)
                    TaskCompletionSource.SetResult(0);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Needs MigrationConfig to be set; it replaces any earlier source, so a token handed out
        /// before this call is not cancelled through the new source.
        /// </summary>
        public void InitializeCancellationToken()
        {
            MigrationConfig.cts = new CancellationTokenSource();
            MigrationConfig.CancellationToken = MigrationConfig.cts.Token;
        }

        public void CreateReportItem(SMTransferredItem item)
        {
            try
            {
                MigrationConfig.NotifySMItemTransferred(item);
            }
            catch (Exception)
            {
                // Supressing error as review log wont generate manual classification report.
            }
        }
    }
}
