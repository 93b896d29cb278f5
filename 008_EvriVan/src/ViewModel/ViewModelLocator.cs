using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using EvriVan.ViewModel;

namespace EvriVan.ViewModel
{
    
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// 初始化ViewModelLocator类的新实例。
        /// </summary>
        public ViewModelLocator()
        {
            // This must run before any property below is read, because each getter resolves
            // through ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // SimpleIoc throws if the same type is registered twice, so constructing a second
            // locator against SimpleIoc.Default fails at this line.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<FirmwareUpdataViewModel>();
            SimpleIoc.Default.Register<SettingViewModel>();
            SimpleIoc.Default.Register<RFportMatchViewModel>();
            SimpleIoc.Default.Register<TestTimeViewModel>();
            SimpleIoc.Default.Register<LoginViewModel>();
            SimpleIoc.Default.Register<IncomingCheckViewModel>();
            SimpleIoc.Default.Register<PackingCodeViewModel>();     //封箱绑定界面
            SimpleIoc.Default.Register<ItestRFSetViewModel>();
            SimpleIoc.Default.Register<IQxstreamRFSetViewModel>();
            SimpleIoc.Default.Register<IQRFSetViewModel>();
            // Registered types are resolved as one shared instance per type, so every screen bound
            // to SiliconRFSet sees the same Setting and messenger registration.
            SimpleIoc.Default.Register<SiliconRFSetViewModel>();
            SimpleIoc.Default.Register<DataAnalysisViewModel>();
            SimpleIoc.Default.Register<DongleRFSetViewModel>();

            // A view model that is not registered here makes its getter throw at resolve time.
            SimpleIoc.Default.Register<LicenseUpdataViewModel>();
        }
        

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                // Each getter resolves from the container on every read; with the default
                // SimpleIoc registration this returns the same shared instance each time.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }
        /// <summary>
        /// Gets the Setting property.
        /// </summary>
        public SettingViewModel Setting
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SettingViewModel>();
            }
        }

        /// <summary>
        /// Gets the Updata property.
        /// </summary>
        public FirmwareUpdataViewModel Updata
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FirmwareUpdataViewModel>();
            }
        }
        /// <summary>
        /// Gets the RFportMatch property.
        /// </summary>
        public RFportMatchViewModel RFportMatch
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RFportMatchViewModel>();
            }
        }
        /// <summary>
        /// Gets the TestTimeModel property.
        /// </summary>
        public TestTimeViewModel TestTime
        {
            get
            {
                return ServiceLocator.Current.GetInstance<TestTimeViewModel>();
            }
        }
        /// <summary>
        /// Gets the LoginModel property.
        /// </summary>
        public LoginViewModel Login
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LoginViewModel>();
            }
        }
        /// <summary>
        /// Gets the IncomingCheckModel property.
        /// </summary>
        public IncomingCheckViewModel IncomingCheck
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IncomingCheckViewModel>();
            }
        }
        /// <summary>
        /// Gets the packingCodeModel property.
        /// </summary>
        public PackingCodeViewModel PackingCode
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PackingCodeViewModel>();
            }
        }
        /// <summary>
        /// Gets the ItestRFSetModel property.
        /// </summary>
        public ItestRFSetViewModel ItestRFSet
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ItestRFSetViewModel>();
            }
        }

        /// <summary>
        /// Gets the IQxstreamRFSetModel property.
        /// </summary>
        public IQxstreamRFSetViewModel IQxstreamRFSet
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IQxstreamRFSetViewModel>();
            }
        }
        /// <summary>
        /// Gets the IQRFSetModel property.
        /// </summary>
        public IQRFSetViewModel IQRFSet
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IQRFSetViewModel>();
            }
        }
        /// <summary>
        /// Gets the SiliconRFSetModel property.
        /// </summary>
        public SiliconRFSetViewModel SiliconRFSet
        {
            get
            {
                // The instance is created on first resolve, so its messenger registration is
                // active only from then on, and messages sent before that are missed.
                return ServiceLocator.Current.GetInstance<SiliconRFSetViewModel>();
            }
        }

        /// <summary>
        /// Gets the DataAnalysisVM property.
        /// </summary>
        public DataAnalysisViewModel DataAnalysisVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DataAnalysisViewModel>();
            }
        }
        /// <summary>
        /// Gets the DongleRFSetModel property.
        /// </summary>
        public DongleRFSetViewModel DongleRFSet
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DongleRFSetViewModel>();
            }
        }

        /// <summary>
        /// Gets the UpdateLicense property.
        /// </summary>
        public LicenseUpdataViewModel UpdateLicense
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LicenseUpdataViewModel>();
            }
        }


        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup()
        {
        }
    }
}
