/*
 * Starts the app: on a normal launch it reuses or creates a Frame as the window content, navigates
 * an empty frame to MainPage and activates the window, while a prelaunch activation only sets up
 * the frame.
 */
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace 血氧濃度計藍牙連線程式_2
{
    /// <summary>
    /// 提供應用程式專屬行為以補充預設的應用程式類別。
    /// </summary>
    sealed partial class App : Application
    {
        /// <summary>
        /// 初始化單一應用程式物件。這是第一行執行之撰寫程式碼，
        /// 而且其邏輯相當於 main() 或 WinMain()。
        /// </summary>
        public App()
        {
            // Loads the App's XAML-declared resources before any page uses them.
            this.InitializeComponent();
        }

        /// <summary>
        /// 在應用程式由終端使用者正常啟動時叫用。
        /// </summary>
        /// <param name="e">關於啟動要求和處理序的詳細資料。</param>
        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            Frame rootFrame = Window.Current.Content as Frame;

            // 當視窗中已有內容時，不重複應用程式初始化，
            // 只確定視窗是作用中
            if (rootFrame == null)
            {
                // 建立框架做為巡覽內容，並將框架放在目前視窗中
                rootFrame = new Frame();
                Window.Current.Content = rootFrame;
            }

            // A prelaunch starts the app in the background, so navigation and activation wait
            // until a real launch calls OnLaunched again.
            if (e.PrelaunchActivated == false)
            {
                if (rootFrame.Content == null)
                {
                    // 在巡覽堆疊未還原時，巡覽至第一頁
                    rootFrame.Navigate(typeof(MainPage), e.Arguments);
                }
                // 確定目前視窗是作用中
                Window.Current.Activate();
            }
        }
    }
}
