namespace Daldevik {
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {

        public App() {
            Globals.PlatformType = Platform.SA;
        }
    }
}
