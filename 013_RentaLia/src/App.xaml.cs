/*
 * Starts the WPF application. It switches the working directory to an EIServer folder on the
 * system drive and takes the listening port, plus an optional process id, from the command line,
 * falling back to a per-session default. It then registers services, device controls, views, view
 * models, models and validators in the shared SimpleInjector container on Kernel, and resolves
 * BRITETECUtils before the integrator. If container setup fails, the error is logged, Shutdown is
 * requested and startup stops at the null check; otherwise the integrator gets the port and drives
 * a main window that is shown once and then hidden, under a single-instance guard. Unhandled
 * AppDomain exceptions are logged and end the process.
 */
using System;
using System.Linq;
using System.Windows;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.ViewModels;
using RentaLia.Services;
using RentaLia.Validation;
using EmergepayIntegration;
using HardwareLibrary;
using HardwareLibrary.Interfaces;
using IOC;
using ServerlessGiftIntegration;
using SimpleInjector;
using SimpleInjector.Lifestyles;

namespace RentaLia
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// Default port is 8000 plus the Windows session id, so two sessions on one machine get
		/// different ports; for example session 2 gives 8002.
		/// </summary>
		private static int _port = 8000 + System.Diagnostics.Process.GetCurrentProcess().SessionId;

		/// <summary>
		/// Startup handler; every step below runs in order on the UI thread before any window
		/// exists.
		/// </summary>
		private void App_Startup(object sender, StartupEventArgs args)
		{
			// Subscribed before any other step, so an exception escaping later code, such as a
			// missing EIServer folder in SetCurrentDirectory, still reaches the log-and-exit
			// handler.
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
			// Root of the drive holding the Windows system directory, for example "C:\".
			var drive = System.IO.Path.GetPathRoot(Environment.SystemDirectory);		
			// Kept on FilePathHelper because the next line replaces the current directory, and the
			// launch directory could not be recovered afterwards.
			FilePathHelper.OriginalWorkingDirectory = System.IO.Directory.GetCurrentDirectory();
			// From here on, relative paths resolve under this EIServer folder. If the folder does
			// not exist, SetCurrentDirectory throws outside any try block.
			System.IO.Directory.SetCurrentDirectory($@"{drive}\MivoNo\EIServer\");
			// Expected arguments are a port, then optionally a process id, for example "9001
			// 4321"; with no arguments the session-based default stays in effect.
			if (args.Args.Length > 0)
			{
				try
				{
					// int.Parse throws on non-numeric or out-of-range text. Because this happens
					// before the second argument is read, a bad port also leaves processID unset.
					_port = int.Parse(args.Args[0]);
					if (args.Args.Length > 1)
					{
						EiManager.processID = args.Args[1];
					}
				}
				catch //fall back to the default if it couldn't parse
				{
					// Restores the session-based default after a failed parse.
					_port = 8000 + System.Diagnostics.Process.GetCurrentProcess().SessionId;
				}
			}

			// Stays null unless resolution below succeeds; the check after the try block relies on
			// this to stop startup.
			IEasyIntegrator easyIntegrator = null;

			try
			{
				// With a thread-scoped default, every Lifestyle.Scoped registration below is
				// shared within one thread scope, and SimpleInjector throws when such a service is
				// resolved with no active scope.
				Kernel.Container.Options.DefaultScopedLifestyle= new ThreadScopedLifestyle();
				// Singleton, so the instance created explicitly before the integrator is the same
				// one used for the rest of the process.
				Kernel.Container.Register<eiserver.BRITETECUtils>(Lifestyle.Singleton);
				// One integrator for the life of the process; it is handed to MainWindow further
				// down.
				Kernel.Container.Register<IEasyIntegrator, EasyIntegrator>(Lifestyle.Singleton);
				Kernel.Container.Register<ICustomer, Customer>(Lifestyle.Transient);
				Kernel.Container.Register<BritetecViewModelFactory>(Lifestyle.Singleton);
				// Delegate registrations build BritetecScreen with a specific view-model factory.
				// BritetecScreen serves several screen interfaces, so the container cannot pick its
				// constructor argument automatically.
				Kernel.Container.Register<IBritetecScreen>(() => new BritetecScreen(Kernel.Container.GetInstance<BritetecViewModelFactory>()), Lifestyle.Scoped);
				// Registered without a lifestyle, which in SimpleInjector means the container
				// default, transient.
				Kernel.Container.Register<ProcessEmvViewModelFactory>();
				// A separate registration from IBritetecScreen, so within one scope IProcessEMV
				// and IBritetecScreen resolve to two different BritetecScreen objects with
				// different factories.
				Kernel.Container.Register<IProcessEMV>(() => new BritetecScreen(Kernel.Container.GetInstance<ProcessEmvViewModelFactory>()), Lifestyle.Scoped);
				Kernel.Container.Register<CustomerTransactionViewModelFactory>();
				Kernel.Container.Register<ICustomerTransaction>(() => new BritetecScreen(Kernel.Container.GetInstance<CustomerTransactionViewModelFactory>()), Lifestyle.Scoped);
				Kernel.Container.Register<ResultsWindowViewModelFactory>();
				Kernel.Container.Register<IResultsWindow>(() => new BritetecScreen(Kernel.Container.GetInstance<ResultsWindowViewModelFactory>()), Lifestyle.Scoped);
				Kernel.Container.Register<ZalraVex.Interface.ICertificateAcceptance, CertificateAcceptance>(Lifestyle.Scoped);
				Kernel.Container.Register<ISetup, Setup>(Lifestyle.Scoped);
				Kernel.Container.Register<IRecurringPayments, RecurringPayments>(Lifestyle.Scoped);
				// Transient services here and below give a new instance on every resolve, so no
				// state carries over between uses.
				Kernel.Container.Register<IPinpadSplash, PinpadSplash>(Lifestyle.Transient);
				Kernel.Container.Register<IEnterPassword, EnterPassword>(Lifestyle.Scoped);
				// Each device-control interface maps to its own concrete control, and each is
				// transient.
				Kernel.Container.Register<ZalraVex.Interface.IMagtekIPadControl, MagtekIPadControl>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.IMt30Control, Mt30Control>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.IPINPadEmulatorControl, PINPadEmulatorControl>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.IRbaControl, RbaControl>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.IS80Control, S80Control>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.ISoftPayControl, SoftPayControl>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.IVerifoneControl, VerifoneControl>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.IMp200Control, Mp200Control>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.IMt30SControl, Mt30SControl>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.ITransLinkControl, TransLinkControl>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.IIct250Control, Ict250Control>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.ICloverControl, CloverControl>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.ICloverAdvancedControl, CloverAdvancedControl>(Lifestyle.Transient);
				Kernel.Container.Register<ZalraVex.Interface.IBritetecQuestion, BritetecQuestion>(Lifestyle.Scoped);
				Kernel.Container.Register<IIpDeviceRequests, IpDeviceRequests>(Lifestyle.Transient);
				Kernel.Container.Register<ITransLinkPinpadManager, ZalraVex.Interface.TransLinkPinpadManager>(Lifestyle.Transient);
				Kernel.Container.Register<IUpdateExpirationDateControl, UpdateExpirationDateControl>(Lifestyle.Scoped);
				Kernel.Container.Register<IUpdatePaymentNameControl, UpdatePaymentNameControl>(Lifestyle.Scoped);
				Kernel.Container.Register<ICardScreenViewModel, CardScreenViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IDebitSaleViewModel, DebitSaleViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IDebitReturnViewModel, DebitReturnViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IGiftRedeemViewModel, GiftRedeemViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IGiftAddValueViewModel, GiftAddValueViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IGiftBalanceViewModel, GiftBalanceViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IGiftRedeemMaxViewModel, GiftRedeemMaxViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IGiftVoidViewModel, GiftVoidViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IShowSignatureViewModel, ShowSignatureViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IGetSignatureViewModel, GetSignatureViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IAchSaleViewModel, AchSaleViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IAchReturnViewModel, AchReturnViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IEmvScreenViewModel, EmvScreenViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<ICreditSaveCardViewModel, CreditSaveCardViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IResultsViewModel, ResultsViewModel>(Lifestyle.Transient);
				// No lifestyle given, so this uses the transient default.
				Kernel.Container.Register<IUpdatePaymentsViewModel, UpdatePaymentsViewModel>();
				Kernel.Container.Register<ICardEntryViewModel, CardEntryViewModel>(Lifestyle.Scoped);
				Kernel.Container.Register<IGiftCardEntryViewModel, GiftCardEntryViewModel>(Lifestyle.Scoped);
				Kernel.Container.Register<ISmartDeviceCardEntryViewModel, SmartDeviceCardEntryViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<ISignatureViewModel, SignatureViewModel>();
				Kernel.Container.Register<ICheckEntryViewModel, AchEntryViewModel>(Lifestyle.Scoped);
				Kernel.Container.Register<ISavedPaymentMethodsGridViewModel, SavedPaymentMethodsGridViewModel>(Lifestyle.Scoped);
				Kernel.Container.Register<ISaleSummaryViewModel, SaleSummaryViewModel>(Lifestyle.Scoped);
				Kernel.Container.Register<ICvvResponseDialogViewModel, CvvResponseDialogViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IBritetecQuestionDialogViewModel, BritetecQuestionDialogViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IDebitCreditSelectionViewModel, DebitCreditSelectionViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IProgressViewModel, ProgressViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IBatchDetailInfoViewModel, BatchDetailInfoViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IAlertMessageViewModel, AlertMessageViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<ICustomerInfoViewModel, CustomerInfoViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<ICustomerTransactionViewModel, CustomerTransactionViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IPaymentMethodSelectionViewModel, PaymentMethodSelectionViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<IResultsWindowViewModel, ResultsWindowViewModel>(Lifestyle.Transient);
				Kernel.Container.Register<ISignatureView, SignatureControl>(Lifestyle.Transient);
				Kernel.Container.Register<ICheckEntryView, CheckControl>(Lifestyle.Scoped);
				Kernel.Container.Register<IPaymentMethodsGridView, SavedPaymentMethodsGrid>(Lifestyle.Scoped);
				Kernel.Container.Register<ISaleSummaryView, SaleSummaryControl>(Lifestyle.Scoped);
				Kernel.Container.Register<ICustomerInfoView, CustomerInfoView>(Lifestyle.Transient);
				Kernel.Container.Register<IResultsView, ResultsControl>(Lifestyle.Transient);
				Kernel.Container.Register<IPaymentMethodSelectionView, PaymentMethodSelectionControl>(Lifestyle.Transient);
				Kernel.Container.Register<IUpdateExpirationDateDialogViewModel, UpdateExpirationDateDialogViewModel>(Lifestyle.Scoped);
				Kernel.Container.Register<IUpdatePaymentNameDialogViewModel, UpdatePaymentNameDialogViewModel>(Lifestyle.Scoped);
				// Three entry-view interfaces all build a CardEntryControl, distinguished only by
				// the view model injected. Each is scoped, so one control per interface per scope,
				// even when its view model is transient.
				Kernel.Container.Register<ICardEntryView>(()=>new CardEntryControl(Kernel.Container.GetInstance<ICardEntryViewModel>()), Lifestyle.Scoped);
				Kernel.Container.Register<IGiftCardEntryView>(() => new CardEntryControl(Kernel.Container.GetInstance<IGiftCardEntryViewModel>()), Lifestyle.Scoped);
				Kernel.Container.Register<ISmartDeviceManualEntryView>(() => new CardEntryControl(Kernel.Container.GetInstance<ISmartDeviceCardEntryViewModel>()), Lifestyle.Scoped);
				Kernel.Container.Register<IBritetecDialog, BritetecDialog>(Lifestyle.Scoped);
				// Scoped models: every component resolved in the same scope that asks for one of
				// these receives the same instance.
				Kernel.Container.Register<RentaLia.Interfaces.Models.CardEntryModel>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.Models.GiftCardEntryModel>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.Models.Level2TaxModel>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.Models.ResultsModel>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.Models.AmountModel>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.Models.SignatureModel>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.Models.AchEntryModel>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.Models.SavedPaymentsModel>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.Models.CustomerInfoModel>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.Models.TransactionModel>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.Models.CustomerTransactionModel>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.Models.TipModel>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.IGeoDataService, RentaLia.Services.GeoDataService>(Lifestyle.Scoped);
				Kernel.Container.Register<RentaLia.Interfaces.IAchService, RentaLia.Services.AchService>(Lifestyle.Scoped);
				// Validators are keyed by model type through IValidator<T>, so consumers ask for
				// the validator of the model they hold.
				Kernel.Container.Register<IValidator<RentaLia.Interfaces.Models.CardEntryModel>, CardEntryModelValidation>(Lifestyle.Scoped);
				Kernel.Container.Register<IValidator<RentaLia.Interfaces.Models.AchEntryModel>, AchEntryModelValidation>(Lifestyle.Scoped);
				// Payment and gift integrations are transient, giving each consumer a fresh
				// client.
				Kernel.Container.Register<HardwareLibrary.Interfaces.IVtsClient, VtsClient>(Lifestyle.Transient);
				Kernel.Container.Register<IPaymentServiceLayer, PaymentServiceLayer>(Lifestyle.Transient);
				Kernel.Container.Register<ITslClass, TSLClass>(Lifestyle.Transient);
				Kernel.Container.Register<IEmergepay, Emergepay>(Lifestyle.Transient);
				// This is the last registration. SimpleInjector locks the container on the first
				// GetInstance, and any Register call after that throws.
				Kernel.Container.Register<IServerlessGift, ServerlessGift>(Lifestyle.Transient);

				// Need to create this before the IEasyIntegrator because it will call LogToFile which needs BRITETECUtils
				Kernel.Container.GetInstance<eiserver.BRITETECUtils>();
				// Resolving here builds the integrator's whole dependency graph, so a broken
				// registration surfaces as an exception caught below.
				easyIntegrator = Kernel.Container.GetInstance<IEasyIntegrator>();
			}
			catch (Exception e)
			{
				// A failure while writing the log is swallowed, so Shutdown in the finally block
				// always runs.
				try
				{
					var sessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId;
					// The session id is included to tell apart logs from several sessions writing
					// the same file.
					Log.AdhocLog("StartupErrorLog.txt", $"{Environment.NewLine}{DateTime.Now} Session: {sessionId} - Exception during application startup: {e}");
				}
				catch (Exception)
				{
				}
				finally  // Startup from main form is async we need to guarantee shutdown on the UI thread
				{
					// Shutdown does not end this method. Control continues to the null check
					// below, which returns because easyIntegrator was never assigned when the
					// exception was thrown.
					Shutdown();					
				}
			}

			// Null only when container setup threw.
			if (easyIntegrator == null) return;
			// The port must be set before the main window is built around the integrator.
			easyIntegrator.Port = _port;
			// Run returns false when another instance already exists; in that case the window
			// created on the next line is never shown.
			var wpfSingleInstance = new SingleApplication();
			var mainWindow = new MainWindow(easyIntegrator);
			// If there is more than one instance running, exit this one
			if (!wpfSingleInstance.Run(mainWindow)) return;
			// Disabled before the window is first shown.
			ZalraVex.Interface.StaticMethods.DisableWPFTabletSupport();
			// Show followed by Hide creates and initialises the window's native handle, leaving
			// the application running with no visible main window.
			mainWindow.Show();			
			mainWindow.Hide();			
		}

		/// <summary>
		/// Last-chance handler for exceptions no other code caught.
		/// </summary>
		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
			try
			{
				// Timestamp uses the sortable "s" format so lines in the log file order by time.
				Log.AdhocLog("UnhandledExceptionLog.txt", $"{DateTime.Now.ToString("s")} - {args.ExceptionObject}{Environment.NewLine}");				
			}			
			finally
			{
				// In finally, so the process always exits with code 1 even if writing the log
				// throws, skipping the normal WPF shutdown.
				Environment.Exit(1);
			}
		}
	}
}
