/*
 * Connects to a paired Bluetooth LE device through one GATT service, receives frames by
 * notification, checks and decodes them, and saves the decoded rows to a CSV file the user picks.
 * A start-up dialog chooses live measurement or memory export. function_select then routes every
 * frame to either the measurement parser or the memory parser; both share the parsed fields, the
 * model check, dataList and the file. The expected order is: pick a file, select a device,
 * connect. Notifications arrive only after that, and a 10-second timer rewrites the notification
 * setting to notice a lost link. Saving rewrites the whole file from dataList, releases the
 * service and returns the page to its start state through Set_Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Globalization;
using Windows.System;
using Windows.Storage.Provider;
using Windows.Storage.Streams;
using Windows.UI.ViewManagement;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;
using Windows.ApplicationModel;//PackageVersion
using Windows.ApplicationModel.Core;

// 空白頁項目範本已記錄在 http://go.microsoft.com/fwlink/?LinkId=402352&clcid=0x404

namespace 血氧濃度計藍牙連線程式_2
{
    /// <summary>
    /// 可以在本身使用或巡覽至框架內的空白頁面。
    /// </summary>
    public sealed partial class MainPage : Page
    {
        /////////////////////////////////////////////////////////////////////////////////////

        // 裝置狀態
        bool deviceConnectionState;

        // 選擇的裝置型號 false:SA300、true:310
        bool device_model;

        // 選擇的時間來源 false:電腦、true:裝置
        bool time_source;

        // true:記憶體資料匯出
        bool function_select;

        // 檢查傳入的資料
        bool isCorrect;

        // 記憶體匯出是第一次傳入的資料
        bool isFirst;

        // 記憶體匯出是否存檔
        bool isSaved;

        // 檢查模式
        bool wrong_model;

        // 儲存檔案
        StorageFile file;

        // 傳入的位元組
        string hexString;

        // 電腦時間
        DateTime DateTime_PC;

        /// <summary>
        /// Date parts of the last accepted frame, each parsed from one two-digit hex byte text, so
        /// each lies in 0 to 255. Measure_Data_Parse fills them only when time_source is true;
        /// Memory_Data_Parse always fills them.
        /// </summary>
        byte year_data = 0, month_data = 0, day_data = 0, hour_data = 0, minute_data = 0, second_data = 0;
        /// <summary>
        /// Built once per accepted frame and reused in that frame's CSV row. The device path leaves
        /// month and day unpadded; the PC path pads them to two digits.
        /// </summary>
        string date_str, time_str;

        /// <summary>
        /// Frame bytes 7 and 8. When both are zero and alarm_flag is 0 or an unknown value, the
        /// page shows the measuring text and records no row.
        /// </summary>
        ushort spo2_data = 0, hr_data = 0;
        /// <summary>
        /// Frame byte 9. It is a CSV column for the SA300 model only, but both parsers use it for
        /// the model check on every frame.
        /// </summary>
        byte act_data = 0;
        /// <summary>
        /// Frame byte 10, read only in measurement mode. Measure_UI_Update maps 1 to 5 onto the
        /// three V columns and treats every other value like 0.
        /// </summary>
        ushort alarm_flag = 0;

        // 儲存的週期
        byte save_cycle = 1;

        // 週期
        byte cycle_count = 0;

        // 傳入資料有誤的次數
        int measure_error_count = 0; // 量測
        /// <summary>
        /// Record number of the latest memory frame, computed as byte 12 × 32 + byte 13. The export
        /// is written once a frame numbered 1 arrives.
        /// </summary>
        int Memory_NO = 0; // 記憶體匯出
        /// <summary>
        /// Number of the first accepted memory frame after Set_Default. Memory_Data_List uses it as
        /// the expected row count.
        /// </summary>
        int Memory_NO_First = 0; // 第一次傳入的記憶體號碼
        /// <summary>
        /// Counts bad memory frames in a row. The next good frame sets it back to zero.
        /// </summary>
        int memory_error_count = 0; // 記憶體匯出

        /////////////////////////////////////////////////////////////////////////////////////

        // 儲存顯示的資料
        List<string> dataList = new List<string>();

        // 當記憶體有錯誤時，List會跑兩次
        // 把filelist的資料寫進這個List
        List<string> dataList_Temp = new List<string>();

        /////////////////////////////////////////////////////////////////////////////////////

        // 儲存別的硬體呼叫這個程式的服務
        Guid RMserviceGuid = new Guid("0000F680-0000-1000-8000-00805F9B34FB");

        // 儲存別的硬體呼叫這個程式的服務的特徵
        Guid RMMeasurement = new Guid("0000F682-0000-1000-8000-00805F9B34FB");

        // 索引中的特徵
        private const int CHARACTERISTIC_INDEX = 0;

        // 特性通知類型
        private const GattClientCharacteristicConfigurationDescriptorValue CHARACTERISTIC_NOTIFICATION_TYPE = GattClientCharacteristicConfigurationDescriptorValue.Notify;

        // 儲存'RMserviceGuid'所取得的服務
        GattDeviceService RMservice;

        // 儲存'RMMeasurement'所取得的特徵
        GattCharacteristic RMreader;

        /// <summary>
        /// Ping timer. It is non-null only while a connection is being watched, so every stop
        /// elsewhere checks it for null and then drops it.
        /// </summary>
        DispatcherTimer dispatcherTimer;

        /////////////////////////////////////////////////////////////////////////////////////

        public MainPage()
        {
            
            // These are the same start values Set_Default gives later. isFirst lets the first
            // accepted memory frame set Memory_NO_First.
            isFirst = true;
            save_cycle = 1;
            InitializeComponent();

            // Hiding or minimising the window raises a toast. Restoring the window shows nothing.
            Window.Current.VisibilityChanged += Visibility_Changed; //視窗關閉時顯示的訊息
            // This call is not awaited. The mode dialog, the count reset and the title update are
            // queued on the UI dispatcher and run after the constructor returns, so the page is
            // fully built when the dialog appears.
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                Function_Select();
                TextBox_Count.Text = "0";
                Show_Version();
            });
        }

        /// <summary>
        /// Fills the ToastText02 template's two text elements: the first gets the title and the
        /// second the body. Only the change to hidden shows a toast.
        /// </summary>
        private void Visibility_Changed(object sender, VisibilityChangedEventArgs e)
        {

            if (!e.Visible)
            {
                

                XmlDocument template = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastText02);

                XmlNodeList texts = template.GetElementsByTagName("text");
                // Index 0 and index 1 are the two text nodes that this template provides.
                texts[0].AppendChild(template.CreateTextNode("警告"));
                texts[1].AppendChild(template.CreateTextNode("請不要將視窗最小化。"));


                ToastNotification toast = new ToastNotification(template);
                ToastNotificationManager.CreateToastNotifier().Show(toast);
            }
        }

        /// <summary>
        /// Sets the title bar text to "V" followed by major.minor.build of the package version; the
        /// revision part is left out.
        /// </summary>
        private void Show_Version()
        {

            ApplicationView appView = ApplicationView.GetForCurrentView();


            // Package.Current is available only in a packaged app, which this page assumes.
            var packageVersion = Package.Current.Id.Version;
            var version = string.Format(
                "{0}.{1}.{2}",
                packageVersion.Major,
                packageVersion.Minor,
                packageVersion.Build
            );


            appView.Title = "V" + version;
            

        }

        /// <summary>
        /// Shows the mode choice. Both commands share one handler, which tells them apart by label
        /// text. Because the cancel index is 1, Escape picks memory export.
        /// </summary>
        private async void Function_Select()
        {
            
            MessageDialog msgbox = new MessageDialog("選擇您要操作的模式。", "請選擇模式");
            msgbox.Commands.Add(new UICommand("即時量測", new UICommandInvokedHandler(this.Function_Select_CommandInvokedHandler)));
            msgbox.Commands.Add(new UICommand("記憶體資料匯出", new UICommandInvokedHandler(this.Function_Select_CommandInvokedHandler)));

            // DefaultCommandIndex 0 makes Enter pick live measurement.
            msgbox.DefaultCommandIndex = 0;
            msgbox.CancelCommandIndex = 1;

            await msgbox.ShowAsync();
        }

        /// <summary>
        /// Every branch starts a device search and sets function_select. Any label other than the
        /// two known ones gets the measurement setup. Measurement shows the time source, save
        /// cycle, value panels and save button. Memory export hides them, because memory rows carry
        /// the device's own time and are written automatically when the record numbered 1 arrives.
        /// </summary>
        private void Function_Select_CommandInvokedHandler(IUICommand command)
        {
            if (command.Label == "即時量測")
            {
                // PairedDevices is async void. It starts here and returns at its first await, so
                // the mode fields below are set before the device list is filled.
                PairedDevices();
                function_select = false;
                TextBox_Mode.Text = "即時量測";
                ComboBox_Time_Source.Visibility = Visibility.Visible;
                ComboBox_Save_Cycle.Visibility = Visibility.Visible;
                Date_Time_SP.Visibility = Visibility.Visible;
                SpO2_SP.Visibility = Visibility.Visible;
                Heart_Rate_SP.Visibility = Visibility.Visible;
                SpO2_Alarm_SP.Visibility = Visibility.Visible;
                HR_Alarm_SP.Visibility = Visibility.Visible;
                SaveButton.Visibility = Visibility.Visible;
                ACT_SP.Visibility = Visibility.Visible;
            }
            else if (command.Label == "記憶體資料匯出")
            {
                PairedDevices();
                function_select = true;
                TextBox_Mode.Text = "記憶體資料匯出";
                ComboBox_Time_Source.Visibility = Visibility.Collapsed;
                ComboBox_Save_Cycle.Visibility = Visibility.Collapsed;
                Date_Time_SP.Visibility = Visibility.Collapsed;
                SpO2_SP.Visibility = Visibility.Collapsed;
                Heart_Rate_SP.Visibility = Visibility.Collapsed;
                SpO2_Alarm_SP.Visibility = Visibility.Collapsed;
                HR_Alarm_SP.Visibility = Visibility.Collapsed;
                SaveButton.Visibility = Visibility.Collapsed;
                ACT_SP.Visibility = Visibility.Collapsed;
            }
            else
            {
                PairedDevices();
                function_select = false;
                TextBox_Mode.Text = "即時量測";
                ComboBox_Time_Source.Visibility = Visibility.Visible;
                ComboBox_Save_Cycle.Visibility = Visibility.Visible;
                Date_Time_SP.Visibility = Visibility.Visible;
                SpO2_SP.Visibility = Visibility.Visible;
                Heart_Rate_SP.Visibility = Visibility.Visible;
                SpO2_Alarm_SP.Visibility = Visibility.Visible;
                HR_Alarm_SP.Visibility = Visibility.Visible;
                SaveButton.Visibility = Visibility.Visible;
                ACT_SP.Visibility = Visibility.Visible;
            }
        }

        // 配對的裝置
        private async void PairedDevices()
        {

            // The delay comes first. When Set_Default calls this method and then clears the log,
            // the log lines added below arrive after that clear and stay visible.
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            // Sets both scroll viewers to zoom factor 1.5. The null offsets leave their scroll
            // positions as they are.
            SV_1.ChangeView(null, null, 1.5f);
            SV_2.ChangeView(null, null, 1.5f);

            // Finds only device entries that expose RMserviceGuid. Each entry's Id is what
            // InitializeServiceAsync later passes to GattDeviceService.FromIdAsync. The extra
            // property asks for the container id of each entry.
            DeviceInformationCollection foundDevices = await DeviceInformation.FindAllAsync(GattDeviceService.GetDeviceSelectorFromUuid(RMserviceGuid), new string[] { "System.Devices.ContainerId" });

            // 清理列表
            DevicesListBox.Items.Clear();

            // 添加每個裝置到此列表中
            if (foundDevices.Count > 0)
            {
                foreach (var device in foundDevices)
                {
                    // The list holds the DeviceInformation objects themselves, so BtnConnect_Click
                    // can cast the selected item straight back.
                    DevicesListBox.Items.Add(device);
                }
                Log_List("顯示所有配對的藍牙裝置");
                Log_List("請先建立新檔，然後選擇要連線的裝置");
            }
            // 如果沒用配對的裝置就顯示帶有連結的對話框
            else
            {
                // With no match, a dialog offers settings or refresh. Both choices go through
                // Set_Default, which calls this method again, so the dialog keeps returning until
                // a matching device is found.
                NoPaired_Devices();
            }
        }

        private async void NoPaired_Devices()
        {
            MessageDialog msgbox = new MessageDialog("找不到已配對的血氧濃度計，請檢查您的裝置是否已配對或點擊「重新整理」", "找不到已配對裝置");
            msgbox.Commands.Add(new UICommand("開啟設定", new UICommandInvokedHandler(this.NoPaired_Devices_CommandInvokedHandler)));
            msgbox.Commands.Add(new UICommand("重新整理", new UICommandInvokedHandler(this.NoPaired_Devices_CommandInvokedHandler)));

            msgbox.DefaultCommandIndex = 0;
            msgbox.CancelCommandIndex = 1;

            await msgbox.ShowAsync();
        }

        /// <summary>
        /// LaunchUriAsync returns once the settings app has been launched, not when the user leaves
        /// it, so Set_Default starts a new search right away.
        /// </summary>
        private async void NoPaired_Devices_CommandInvokedHandler(IUICommand command)
        {
            // 前往設定 藍牙與其他裝置 新增藍牙或其他設備 開啟
            if (command.Label == "開啟設定")
            {
                await Launcher.LaunchUriAsync(new Uri("ms-settings:bluetooth"));
                Set_Default();
            }
            // 重新偵測裝置
            else
            {
                Set_Default();
            }
        }

        /// <summary>
        /// Called from BtnConnect_Click with the selected list entry. A null result from
        /// FromIdAsync shows the access dialog, and any exception shows the not-supported dialog
        /// with its message also logged. On success, notification setup is started but not awaited,
        /// so this method finishes before notifications are on.
        /// </summary>
        public async void InitializeServiceAsync(DeviceInformation device)
        {
            try
            {
                // A reconnect after a failed ping first stops the old ping timer and releases the
                // old service, so that one timer and one ValueChanged handler stay.
                dispatcherTimer?.Stop();
                dispatcherTimer = null;
                RMservice?.Dispose();
                RMservice = await GattDeviceService.FromIdAsync(device.Id);

                if (RMservice != null)
                {
                    // Not awaited. Exceptions raised inside it are caught by its own try, not by
                    // the try here.
                    ConfigureServiceForNotificationsAsync();
                }
                else
                {
                    // 如果服務為空，則設備為preoccupied
                    MessageDialog cannotAccess = new MessageDialog("本程式未被授予存取權限或該裝置目前正由其他程式使用。");
                    cannotAccess.Title = "無法存取裝置";
                    await cannotAccess.ShowAsync();
                }

            }
            catch (Exception ex)
            {
                Log_List(ex.Message);
                MessageDialog notSupported = new MessageDialog("選擇的裝置不支援，請選擇另一個或嘗試重新配對。");
                notSupported.Title = "裝置不支援";
                await notSupported.ShowAsync();
            }
        }

        /// <summary>
        /// Turns on notifications for the measurement characteristic. On success it locks the setup
        /// controls, starts the ping timer and then subscribes to ValueChanged.
        /// </summary>
        private async void ConfigureServiceForNotificationsAsync()
        {
            try
            {
                GattCommunicationStatus status;

                // Takes the first characteristic with the RMMeasurement id. If the service has
                // none, indexing throws and the outer catch shows the access-denied dialog.
                RMreader = RMservice.GetCharacteristics(RMMeasurement)[CHARACTERISTIC_INDEX];

                // Starts as Unreachable, so a write that throws also falls into the Unreachable
                // branch below. In that case the user sees the connection-failure dialog first and
                // then the unreachable one.
                status = GattCommunicationStatus.Unreachable;

                Log_List("連線中...");
                try
                {
                    status = await RMreader.WriteClientCharacteristicConfigurationDescriptorAsync(CHARACTERISTIC_NOTIFICATION_TYPE);

                }
                catch (Exception ex)
                {
                    Log_List(ex.Message);
                    MessageDialog aboutConnectionFailure = new MessageDialog("請檢查您的裝置設定。", "無法與裝置建立連線");
                    await aboutConnectionFailure.ShowAsync();
                }

                if (status == GattCommunicationStatus.Success)
                {
                    Log_List("裝置連線成功");
                    Log_List("讀取中...");
                    // Set before the timer starts, so Ping_Device's first successful tick finds
                    // the state already true and skips its relock branch.
                    deviceConnectionState = true;
                    // 停用介面
                    BtnConnect.IsEnabled = false;
                    BluetoothButton.IsEnabled = false;
                    Button_Switch.IsEnabled = false;
                    Button_Picker.IsEnabled = false;
                    ComboBox_Device_Model.IsEnabled = false;
                    ComboBox_Time_Source.IsEnabled = false;
                    ComboBox_Save_Cycle.IsEnabled = false;
                    DispatcherTimerSetup();
                    Read();
                }
                else if (status == GattCommunicationStatus.Unreachable)
                {
                    MessageDialog aboutUnreachable = new MessageDialog("請檢查您的裝置設定。", "裝置無法訪問");
                    await aboutUnreachable.ShowAsync();
                }
                else
                {
                    MessageDialog CannotDoThis = new MessageDialog("發生不明的錯誤。", "錯誤");
                    await CannotDoThis.ShowAsync();
                }
            }
            catch (Exception ex)
            {
                Log_List(ex.Message);
                MessageDialog aboutConnectionIssue = new MessageDialog("請檢查您的裝置設定。", "裝置存取被拒");
                await aboutConnectionIssue.ShowAsync();
            }
        }

        /// <summary>
        /// Each successful connect attaches valueChanged to the newly obtained RMreader object.
        /// </summary>
        private void Read()
        {


            this.RMreader.ValueChanged += valueChanged;

        }

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so Ping_Device can change controls without
        /// marshalling.
        /// </summary>
        private void DispatcherTimerSetup()
        {



            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            // The TimeSpan arguments are hours, minutes and seconds, so this is a ping every ten
            // seconds.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
            dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, object e)
        {
            Ping_Device();
        }

        /// <summary>
        /// Rewrites the notification setting as a liveness check. If the write throws, the timer is
        /// stopped and dropped, the badge turns gray and a dialog appears, so no later pings
        /// happen. A failed status without an exception only unlocks the controls and clears the
        /// display while the timer keeps running, so a later success can lock them again.
        /// </summary>
        private async void Ping_Device()
        {

            // Defaults to Unreachable, so a thrown write also reaches the else branch below. By
            // then the failure block has already set deviceConnectionState to false, so that
            // branch does nothing.
            GattCommunicationStatus status = GattCommunicationStatus.Unreachable;
            bool pingFailed = false;
            try
            {
                

                status = await RMreader.WriteClientCharacteristicConfigurationDescriptorAsync(CHARACTERISTIC_NOTIFICATION_TYPE);

            }
            catch
            {
                pingFailed = true;
            }

            // The null check lets only the first failing ping show the dialog. It nulls the timer,
            // and any ping that fails after that skips this block.
            if (pingFailed && dispatcherTimer != null)
            {
                ShowButtonGray();
                // Only the reset button is enabled here; the other setup controls stay locked, and
                // the user returns to the start state through Reset.
                ResetButton.IsEnabled = true;
                deviceConnectionState = false;
                dispatcherTimer.Stop();
                dispatcherTimer = null;
                MessageDialog aboutConnectionIssue = new MessageDialog("請檢查您的裝置或藍牙是否已開啟。", "裝置連線中斷");
                await aboutConnectionIssue.ShowAsync();
            }
            
            // A successful write after a lost state locks the controls again, as on connect,
            // since notifications flow once more.
            if (status == GattCommunicationStatus.Success)
            {
                if (!deviceConnectionState)
                {
                    deviceConnectionState = true;
                    BtnConnect.IsEnabled = false;
                    BluetoothButton.IsEnabled = false;
                    Button_Switch.IsEnabled = false;
                    Button_Picker.IsEnabled = false;
                    ComboBox_Device_Model.IsEnabled = false;
                    ComboBox_Time_Source.IsEnabled = false;
                    ComboBox_Save_Cycle.IsEnabled = false;
                    Log_List("裝置現在可以訪問");
                }
            }
            else
            {
                if (deviceConnectionState)
                {
                    // The timer is still running on this path, so the next successful tick finds
                    // the state false and locks the controls again.
                    deviceConnectionState = false;
                    BtnConnect.IsEnabled = true;
                    BluetoothButton.IsEnabled = true;
                    Button_Switch.IsEnabled = true;
                    Button_Picker.IsEnabled = true;
                    ComboBox_Device_Model.IsEnabled = true;
                    ComboBox_Time_Source.IsEnabled = true;
                    ComboBox_Save_Cycle.IsEnabled = true;
                    Log_List("錯誤 - 裝置無法訪問");
                    Clear_UI();
                }
            }
        }

        /// <summary>
        /// Runs on a Bluetooth callback thread, not the UI thread. The value is copied into a byte
        /// array immediately, and the parsing is then queued on the UI dispatcher.
        /// </summary>
        private void valueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            int rmDataLength = (int)args.CharacteristicValue.Length;
            byte[] rmData = new byte[rmDataLength];
            DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(rmData);

            // RunAsync is not awaited, so the handler returns at once. function_select is read
            // when the queued work runs, not when the frame arrived.
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                if (!function_select)
                {
                    ProcessData_Measure(rmData);
                }
                else
                {
                    ProcessData_Memory(rmData);
                }
            });
        }
        
        /// <summary>
        /// Accepts a frame whose text begins with FC and has FE at index 15. Otherwise it looks for
        /// an FE followed by FC, which marks where a frame that began mid-buffer wraps, and rotates
        /// the frame so FC lands at index 0. Any failure counts as one bad frame, including fewer
        /// than 16 bytes, because index 15 then throws.
        /// </summary>
        private void ProcessData_Measure(byte[] bytes)
        {
            try
            {
                bool check = false;
                string[] rotate = null;
                string[] str = null;
                // BitConverter.ToString gives uppercase byte pairs joined by dashes, such as
                // "FC-18-05". After Split, each element is one byte as two hex digits and can be
                // compared with the literals.
                hexString = BitConverter.ToString(bytes);
                str = hexString.Split('-');

                if (str[0] == "FC" && str[15] == "FE")
                {
                    Measure_Data_Parse(str);
                }
                else
                {
                    // Scans from the end, so the right-most FE-FC pair wins. Example: FE at index
                    // 3 and FC at index 4 give a right rotation of 16 − 4 = 12, which moves index
                    // 4 to (4 + 12) mod 16 = 0. This arithmetic assumes exactly 16 elements.
                    for (int i = 15; i >= 1; i--)
                    {
                        if (str[i - 1] == "FE" && str[i] == "FC")
                        {
                            //向右旋轉
                            rotate = RotateArrayRight(str, 16 - i);

                            Measure_Data_Parse(rotate);
                            check = true;
                            break;
                        }
                    }

                    if (check == false)
                    {
                        isCorrect = false;
                        Measure_UI_Update();
                    }
                }
            }
            catch
            {
                // Hex parse errors, index errors and failures inside the parse all end here as one
                // bad frame.
                isCorrect = false;
                Measure_UI_Update();
            }

        }

        /// <summary>
        /// Checksum: bytes 1 to 10 are added modulo 256 and compared, as two uppercase hex digits,
        /// with byte 14. Example: 18 05 0A 0E 1E 00 62 48 03 00 add up to 256, which masks to 0, so
        /// byte 14 must read "00". Bytes 11 to 13 are not part of the sum.
        /// </summary>
        private void Measure_Data_Parse(string[] str)
        {
            int data_int = 0, sum = 0;
            string data_hex = str[14];

            for (int i = 1; i <= 10; i++)
            {
                data_int = int.Parse(str[i], System.Globalization.NumberStyles.AllowHexSpecifier);
                sum = sum + data_int;
                // Masking inside the loop keeps the sum at 255 or below before each addition; the
                // mask after the loop then changes nothing.
                sum = sum & 0xff;
            }
            sum = sum & 0xff;

            if (data_hex == sum.ToString("X2"))
            {
                isCorrect = true;
                // Model check: byte 9 equal to 0x0A is rejected when SA300 is chosen (device_model
                // false), and 0x06 or less is rejected when SA310 is chosen. Either rejection sets
                // wrong_model, which makes Measure_UI_Update reset the page.
                act_data = byte.Parse(str[9], System.Globalization.NumberStyles.HexNumber);

                // 檢查模式
                if (act_data == 0x0A && device_model == false)
                {
                    wrong_model = true;
                    Measure_UI_Update();
                }
                else if (act_data <= 0x06 && device_model == true)
                {
                    wrong_model = true;
                    Measure_UI_Update();
                }
                else
                {
                    // With time_source false, only the PC time is taken. The year-to-second fields
                    // keep older values but are not used for display.
                    wrong_model = false;
                    // 顯示時間
                    if (time_source)
                    {
                        year_data = byte.Parse(str[1], System.Globalization.NumberStyles.HexNumber);
                        month_data = byte.Parse(str[2], System.Globalization.NumberStyles.HexNumber);
                        day_data = byte.Parse(str[3], System.Globalization.NumberStyles.HexNumber);
                        hour_data = byte.Parse(str[4], System.Globalization.NumberStyles.HexNumber);
                        minute_data = byte.Parse(str[5], System.Globalization.NumberStyles.HexNumber);
                        second_data = byte.Parse(str[6], System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        // The PC clock is read when the frame is parsed, which is a little later
                        // than when the device sent it.
                        DateTime_PC = DateTime.Now;
                    }
                    spo2_data = ushort.Parse(str[7], System.Globalization.NumberStyles.HexNumber);
                    hr_data = ushort.Parse(str[8], System.Globalization.NumberStyles.HexNumber);
                    // Byte 10 is read only in this parser. Memory_Data_Parse leaves bytes 10 and
                    // 11 out of its checksum and does not read them.
                    alarm_flag = ushort.Parse(str[10], System.Globalization.NumberStyles.HexNumber);
                    Measure_UI_Update();
                }
            }
            else
            {
                isCorrect = false;
                Measure_UI_Update();
            }
        }

        /// <summary>
        /// Updates the display and, for frames that pass the checks and carry a reading, passes one
        /// CSV row to Measurement_Data_List. Ten bad frames in a row reset the page and show a
        /// dialog; fewer only blank the fields and log a line. Any good frame, including one with a
        /// rejected model, sets the count back to zero.
        /// </summary>
        private async void Measure_UI_Update()
        {

            // Every frame turns the badge green, whether good or bad, since reaching this point
            // means notifications are arriving.
            ShowButtonGreen();

            if (isCorrect)
            {
                measure_error_count = 0;
                
                if (wrong_model)
                {
                    // Set_Default releases the service and clears dataList before the dialog
                    // appears, so rows gathered so far are gone.
                    Set_Default();
                    MessageDialog aboutConnectionIssue = new MessageDialog("選擇的裝置型號不正確，請選擇另一個。", "警告");
                    await aboutConnectionIssue.ShowAsync();
                }
                else
                {
                    StringBuilder ProcessDatastr = new StringBuilder();

                    if (time_source)
                    {
                        // The device sends a two-digit year, so "20" is prefixed as text. Example:
                        // 0x18 → 24 → "2024", and 0x05 → 5 → "2005".
                        TextBox_Year.Text = "20" + year_data.ToString("00");
                        TextBox_Month.Text = month_data.ToString();
                        TextBox_Day.Text = day_data.ToString();
                        TextBox_Hour.Text = hour_data.ToString("00");
                        TextBox_Minute.Text = minute_data.ToString("00");
                        TextBox_Second.Text = second_data.ToString("00");

                        // The month and day stay unpadded here: month 5 and day 3 give "20" + year
                        // + "/5/3", while the PC branch below writes "05" and "03".
                        date_str = "20" + year_data.ToString("00") + "/" + month_data + "/" + day_data;
                        time_str = hour_data.ToString("00") + ":" + minute_data.ToString("00") + ":" + second_data.ToString("00");
                    }
                    else
                    {
                        TextBox_Year.Text = DateTime_PC.ToString("yyyy");
                        TextBox_Month.Text = DateTime_PC.ToString("MM");
                        TextBox_Day.Text = DateTime_PC.ToString("dd");
                        TextBox_Hour.Text = DateTime_PC.ToString("HH");
                        TextBox_Minute.Text = DateTime_PC.ToString("mm");
                        TextBox_Second.Text = DateTime_PC.ToString("ss");

                        // A "/" in a .NET custom date format is the current culture's date
                        // separator, so this text can differ from the device path's fixed "/".
                        date_str = DateTime_PC.ToString("yyyy/MM/dd");
                        time_str = DateTime_PC.ToString("HH:mm:ss");
                    }

                    // alarm_flag sets the last three columns, headed in the file as SpO2 too low,
                    // HR too high and HR too low. 1 marks the first column, 2 the second, 4 the
                    // third, 3 marks the first and second, and 5 the first and third. 0 and any
                    // other value, such as 6, show normal and mark none.
                    switch (alarm_flag)
                    {
                        // 正常
                        case 0x0000:
                            // Both values at zero count as no reading yet. The measuring text is
                            // shown and no row is passed on, so cycle_count does not advance.
                            if (spo2_data == 0 && hr_data == 0)
                            {
                                SPO2_Alarm.Content = "量測中...";
                                // White at alpha 96 is the neutral background that Clear_UI also
                                // uses. In this switch, 80,200,60 is the normal color and
                                // 225,25,25 the alarm color.
                                SPO2_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(96, 255, 255, 255));
                                HR_Alarm.Content = "量測中...";
                                HR_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(96, 255, 255, 255));
                                TextBox_SPO2.Text = "量測中...";
                                TextBox_Pulse_Rate.Text = "量測中...";
                                if (!device_model)
                                {
                                    TextBox_ACT.Text = "量測中...";
                                }
                            }
                            else
                            {
                                SPO2_Alarm.Content = "正常";
                                SPO2_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 80, 200, 60));
                                HR_Alarm.Content = "正常";
                                HR_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 80, 200, 60));

                                TextBox_SPO2.Text = spo2_data + " %";
                                TextBox_Pulse_Rate.Text = hr_data + " BPM";

                                // The empty strings keep the three flag columns present, so every
                                // row has as many columns as the header.
                                string spo2_status = "";
                                string hr_high_status = "";
                                string hr_low_status = "";
                                if (!device_model)
                                {
                                    TextBox_ACT.Text = act_data.ToString();
                                    // SA300 rows carry act_data as a fifth column, matching the
                                    // ACT column in that model's header; SA310 rows leave it out.
                                    ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(act_data).Append(",").Append(spo2_status).Append(",").Append(hr_high_status).Append(",").Append(hr_low_status);
                                    Measurement_Data_List(ProcessDatastr.ToString());
                                }
                                else
                                {
                                    ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(spo2_status).Append(",").Append(hr_high_status).Append(",").Append(hr_low_status);
                                    Measurement_Data_List(ProcessDatastr.ToString());
                                }
                            }

                            break;
                        // SPO2過低
                        case 0x0001:
                            // Flag 1: only the SpO2 column is marked and shown red.
                            SPO2_Alarm.Content = "過低";
                            SPO2_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 225, 25, 25));
                            HR_Alarm.Content = "正常";
                            HR_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 80, 200, 60));
                            TextBox_SPO2.Text = spo2_data + " %";
                            TextBox_Pulse_Rate.Text = hr_data + " BPM";
                            string spo2_flag_1 = "V";
                            string hr_high_flag_1 = "";
                            string hr_low_flag_1 = "";
                            if (!device_model)
                            {
                                TextBox_ACT.Text = act_data.ToString();
                                ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(act_data).Append(",").Append(spo2_flag_1).Append(",").Append(hr_high_flag_1).Append(",").Append(hr_low_flag_1);
                                Measurement_Data_List(ProcessDatastr.ToString());
                            }
                            else
                            {
                                ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(spo2_flag_1).Append(",").Append(hr_high_flag_1).Append(",").Append(hr_low_flag_1);
                                Measurement_Data_List(ProcessDatastr.ToString());
                            }
                            
                            break;
                        // HR過高
                        case 0x0002:
                            // Flag 2: only the HR-too-high column gets the V.
                            SPO2_Alarm.Content = "正常";
                            SPO2_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 80, 200, 60));
                            HR_Alarm.Content = "過高";
                            HR_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 225, 25, 25));
                            TextBox_SPO2.Text = spo2_data + " %";
                            TextBox_Pulse_Rate.Text = hr_data + " BPM";
                            string spo2_flag_2 = "";
                            string hr_high_flag_2 = "V";
                            string hr_low_flag_2 = "";
                            if (!device_model)
                            {
                                TextBox_ACT.Text = act_data.ToString();
                                ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(act_data).Append(",").Append(spo2_flag_2).Append(",").Append(hr_high_flag_2).Append(",").Append(hr_low_flag_2);
                                Measurement_Data_List(ProcessDatastr.ToString());
                            }
                            else
                            {
                                ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(spo2_flag_2).Append(",").Append(hr_high_flag_2).Append(",").Append(hr_low_flag_2);
                                Measurement_Data_List(ProcessDatastr.ToString());
                            }
                            
                            break;
                        // SPO2過低/HR過高
                        case 0x0003:
                            // Flag 3 combines 1 and 2, so SpO2 low and HR high are both marked.
                            SPO2_Alarm.Content = "過低";
                            SPO2_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 225, 25, 25));
                            HR_Alarm.Content = "過高";
                            HR_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 225, 25, 25));
                            TextBox_SPO2.Text = spo2_data + " %";
                            TextBox_Pulse_Rate.Text = hr_data + " BPM";
                            string spo2_flag_3 = "V";
                            string hr_high_flag_3 = "V";
                            string hr_low_flag_3 = "";
                            if (!device_model)
                            {
                                TextBox_ACT.Text = act_data.ToString();
                                ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(act_data).Append(",").Append(spo2_flag_3).Append(",").Append(hr_high_flag_3).Append(",").Append(hr_low_flag_3);
                                Measurement_Data_List(ProcessDatastr.ToString());
                            }
                            else
                            {
                                ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(spo2_flag_3).Append(",").Append(hr_high_flag_3).Append(",").Append(hr_low_flag_3);
                                Measurement_Data_List(ProcessDatastr.ToString());
                            }
                            
                            break;
                        // HR過低
                        case 0x0004:
                            // Flag 4: only the HR-too-low column gets the V.
                            SPO2_Alarm.Content = "正常";
                            SPO2_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 80, 200, 60));
                            HR_Alarm.Content = "過低";
                            HR_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 225, 25, 25));
                            TextBox_SPO2.Text = spo2_data + " %";
                            TextBox_Pulse_Rate.Text = hr_data + " BPM";
                            string spo2_flag_4 = "";
                            string hr_high_flag_4 = "";
                            string hr_low_flag_4 = "V";
                            if (!device_model)
                            {
                                TextBox_ACT.Text = act_data.ToString();
                                ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(act_data).Append(",").Append(spo2_flag_4).Append(",").Append(hr_high_flag_4).Append(",").Append(hr_low_flag_4);
                                Measurement_Data_List(ProcessDatastr.ToString());
                            }
                            else
                            {
                                ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(spo2_flag_4).Append(",").Append(hr_high_flag_4).Append(",").Append(hr_low_flag_4);
                                Measurement_Data_List(ProcessDatastr.ToString());
                            }
                            
                            break;
                        // SPO2過低/HR過低
                        case 0x0005:
                            // Flag 5 combines 1 and 4, so SpO2 low and HR low are both marked.
                            SPO2_Alarm.Content = "過低";
                            SPO2_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 225, 25, 25));
                            HR_Alarm.Content = "過低";
                            HR_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 225, 25, 25));
                            TextBox_SPO2.Text = spo2_data + " %";
                            TextBox_Pulse_Rate.Text = hr_data + " BPM";
                            string spo2_flag_5 = "V";
                            string hr_high_flag_5 = "";
                            string hr_low_flag_5 = "V";
                            if (!device_model)
                            {
                                TextBox_ACT.Text = act_data.ToString();
                                ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(act_data).Append(",").Append(spo2_flag_5).Append(",").Append(hr_high_flag_5).Append(",").Append(hr_low_flag_5);
                                Measurement_Data_List(ProcessDatastr.ToString());
                            }
                            else
                            {
                                ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(spo2_flag_5).Append(",").Append(hr_high_flag_5).Append(",").Append(hr_low_flag_5);
                                Measurement_Data_List(ProcessDatastr.ToString());
                            }
                            
                            break;
                        // 異常 試機狀態
                        default:
                            // Any flag outside 0 to 5 is handled exactly like 0, including the
                            // zero-reading check.
                            if (spo2_data == 0 && hr_data == 0)
                            {
                                SPO2_Alarm.Content = "量測中...";
                                SPO2_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(96, 255, 255, 255));
                                HR_Alarm.Content = "量測中...";
                                HR_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(96, 255, 255, 255));
                                TextBox_SPO2.Text = "量測中...";
                                TextBox_Pulse_Rate.Text = "量測中...";
                                if (!device_model)
                                {
                                    TextBox_ACT.Text = "量測中...";
                                }
                            }
                            else
                            {
                                SPO2_Alarm.Content = "正常";
                                SPO2_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 80, 200, 60));
                                HR_Alarm.Content = "正常";
                                HR_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 80, 200, 60));

                                TextBox_SPO2.Text = spo2_data + " %";
                                TextBox_Pulse_Rate.Text = hr_data + " BPM";

                                string spo2_status = "";
                                string hr_high_status = "";
                                string hr_low_status = "";
                                if (!device_model)
                                {
                                    TextBox_ACT.Text = act_data.ToString();
                                    ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(act_data).Append(",").Append(spo2_status).Append(",").Append(hr_high_status).Append(",").Append(hr_low_status);
                                    Measurement_Data_List(ProcessDatastr.ToString());
                                }
                                else
                                {
                                    ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(spo2_status).Append(",").Append(hr_high_status).Append(",").Append(hr_low_status);
                                    Measurement_Data_List(ProcessDatastr.ToString());
                                }
                            }
                            break;
                    }
                }
            }
            else
            {
                // Only consecutive bad frames count up, since the next good frame and Set_Default
                // both set the count back to zero.
                measure_error_count++;

                // Example: nine bad frames in a row blank the fields nine times, and the tenth
                // calls Set_Default and shows the dialog.
                if (measure_error_count >= 10)
                {
                    Set_Default();
                    MessageDialog aboutConnectionIssue = new MessageDialog("請檢查您的裝置設定或模式。", "傳入的資料有誤");
                    await aboutConnectionIssue.ShowAsync();
                }
                else
                {
                    Log_List("錯誤 - 傳入的資料有誤");
                    TextBox_Year.Text = "";
                    TextBox_Month.Text = "";
                    TextBox_Day.Text = "";
                    TextBox_Hour.Text = "";
                    TextBox_Minute.Text = "";
                    TextBox_Second.Text = "";
                    TextBox_SPO2.Text = "";
                    TextBox_Pulse_Rate.Text = "";
                    SPO2_Alarm.Content = "";
                    SPO2_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(96, 255, 255, 255));
                    HR_Alarm.Content = "";
                    HR_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(96, 255, 255, 255));
                    if (!device_model)
                    {
                        TextBox_ACT.Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same framing and rotation as ProcessData_Measure but with FD as the start byte,
        /// so a frame starting with FC is not accepted as it is. Errors, including frames shorter
        /// than 16 bytes, count as bad memory frames.
        /// </summary>
        private void ProcessData_Memory(byte[] bytes)
        {
            try
            {
                bool check = false;
                string[] rotate = null;
                string[] str = null;
                hexString = BitConverter.ToString(bytes);
                str = hexString.Split('-');
                if (str[0] == "FD" && str[15] == "FE")
                {
                    Memory_Data_Parse(str);
                }
                else
                {
                    for (int i = 15; i >= 1; i--)
                    {
                        if (str[i - 1] == "FE" && str[i] == "FD")
                        {
                            //向右旋轉
                            rotate = RotateArrayRight(str, 16 - i);

                            Memory_Data_Parse(rotate);
                            check = true;
                            break;
                        }
                    }

                    if (check == false)
                    {
                        isCorrect = false;
                        Memory_UI_Update();
                    }
                }
            }
            catch
            {
                isCorrect = false;
                Memory_UI_Update();
            }

        }

        /// <summary>
        /// Checksum covers bytes 1 to 13 except 10 and 11, added modulo 256 and compared with byte
        /// 14. The record number is byte 12 × 32 + byte 13; for example, 02 and 05 give 2 × 32 + 5
        /// = 69.
        /// </summary>
        private void Memory_Data_Parse(string[] str)
        {
            int data_int = 0, sum = 0, _No_H = 0, _No_L = 0;
            string data_hex = str[14];

            for (int i = 1; i <= 13; i++)
            {
                if (i != 10 && i != 11)
                {
                    data_int = int.Parse(str[i], System.Globalization.NumberStyles.AllowHexSpecifier);
                    sum = sum + data_int;
                    sum = sum & 0xff;
                }
                
            }
            sum = sum & 0xff;

            if (data_hex == sum.ToString("X2"))
            {
                isCorrect = true;
                act_data = byte.Parse(str[9], System.Globalization.NumberStyles.HexNumber);

                // 檢查模式
                if (act_data == 0x0A && device_model == false)
                {
                    wrong_model = true;
                    Memory_UI_Update();
                }
                else if (act_data <= 0x06 && device_model == true)
                {
                    wrong_model = true;
                    Memory_UI_Update();
                }
                else
                {
                    wrong_model = false;
                    // 顯示時間
                        
                    year_data = byte.Parse(str[1], System.Globalization.NumberStyles.HexNumber);
                    month_data = byte.Parse(str[2], System.Globalization.NumberStyles.HexNumber);
                    day_data = byte.Parse(str[3], System.Globalization.NumberStyles.HexNumber);
                    hour_data = byte.Parse(str[4], System.Globalization.NumberStyles.HexNumber);
                    minute_data = byte.Parse(str[5], System.Globalization.NumberStyles.HexNumber);
                    second_data = byte.Parse(str[6], System.Globalization.NumberStyles.HexNumber);

                    spo2_data = ushort.Parse(str[7], System.Globalization.NumberStyles.HexNumber);
                    hr_data = ushort.Parse(str[8], System.Globalization.NumberStyles.HexNumber);
                    _No_H = int.Parse(str[12], System.Globalization.NumberStyles.HexNumber);
                    _No_L = int.Parse(str[13], System.Globalization.NumberStyles.HexNumber);
                    // Only the first accepted frame after Set_Default sets the expected count. The
                    // export ends at number 1, so the code treats the numbers as counting down
                    // from that total.
                    if (isFirst)
                    {
                        Memory_NO_First = _No_H * 32 + _No_L;
                        isFirst = false;
                    }


                    // Every accepted frame updates Memory_NO, including the first one, so the
                    // first frame can also be the last if its number is 1.
                    Memory_NO = _No_H * 32 + _No_L;
                    Memory_UI_Update();
                }
            }
            else
            {
                isCorrect = false;
                Memory_UI_Update();
            }
        }

        /// <summary>
        /// Builds the memory CSV row from the device date and time, SpO2 and HR, plus act_data for
        /// SA300 only; memory rows have no flag columns. The first bad frame in a row only checks
        /// measure_error_count, which memory frames do not change. From the second bad frame on,
        /// each one adds a log line.
        /// </summary>
        private async void Memory_UI_Update()
        {
            ShowButtonGreen();
            StringBuilder ProcessDatastr = new StringBuilder();
            if (isCorrect)
            {
                memory_error_count = 0;
                

                if (wrong_model)
                {
                    Set_Default();
                    MessageDialog aboutConnectionIssue = new MessageDialog("選擇的裝置型號不正確，請選擇另一個。", "警告");
                    await aboutConnectionIssue.ShowAsync();
                }
                else
                {
                    // Uses the same unpadded date text as the device branch of Measure_UI_Update.
                    date_str = "20" + year_data.ToString("00") + "/" + month_data + "/" + day_data;
                    time_str = hour_data.ToString("00") + ":" + minute_data.ToString("00") + ":" + second_data.ToString("00");

                    
                    if (!device_model)
                    {
                        ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data).Append(",").Append(act_data);
                        Memory_Data_List(ProcessDatastr.ToString());
                    }
                    else
                    {
                        ProcessDatastr.Append(date_str).Append(",").Append(time_str).Append(",").Append(spo2_data).Append(",").Append(hr_data);
                        Memory_Data_List(ProcessDatastr.ToString());
                    }

                    
                }
            }
            else
            {
                memory_error_count++;

                // Example: one bad frame runs the measure count check, the second and third in a
                // row each log an error, and a good frame then sets the count back to zero.
                if (memory_error_count >= 2)
                {
                    Log_List("錯誤 - 傳入的資料有誤");

                }
                else
                {
                    if (measure_error_count >= 10)
                    {
                        Set_Default();
                        MessageDialog aboutConnectionIssue = new MessageDialog("請檢查您的裝置設定或模式。", "傳入的資料有誤");
                        await aboutConnectionIssue.ShowAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Rotates the character (i.e. byte)elements of the array right the specified count.
        /// </summary>
        /// <typeparam name="T">The type of the array.</typeparam>
        /// <param name="array">The array to rotate.</param>
        /// <param name="count">The count to rotate right.</param>
        /// <returns>The rotated array.</returns>
        private static T[] RotateArrayRight<T>(T[] array, int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            // The modulo lets counts of one full length or more wrap, so with length 16 a count of
            // 18 acts as 2. Example with [a,b,c,d] and count 1: the first copy puts d at index 0
            // and the second puts a, b, c after it, giving [d,a,b,c]. A new array is returned and
            // the input is left unchanged.
            count = count % array.Length;
            T[] buffer = new T[array.Length];
            Array.Copy(array, (array.Length - count), buffer, 0, count);
            Array.Copy(array, 0, buffer, count, (array.Length - count));
            return buffer;
        }

        /// <summary>
        /// Items are matched by their ToString text, and any other text changes nothing.
        /// device_model false means SA300 and true means SA310. ACT_SP is shown only for SA300 in
        /// measurement mode; memory mode always hides it.
        /// </summary>
        private async void DeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedItem = e.AddedItems[0].ToString();
            switch(selectedItem)
            {
                case "SA300":
                    device_model = false;
                    if (function_select) //記憶體匯出
                    {
                        ACT_SP.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // The visibility change is queued on the UI dispatcher and awaited, while
                        // the memory branch changes it directly.
                        await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                        {
                            ACT_SP.Visibility = Visibility.Visible;
                        });
                    }
                    break;
                case "SA310":
                    device_model = true;
                    if (function_select) //記憶體匯出
                    {
                        ACT_SP.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                        {
                            ACT_SP.Visibility = Visibility.Collapsed;
                        });
                    }
                    
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Chooses where measurement timestamps come from: the PC clock (false) or the date bytes
        /// in each frame (true). Memory export does not read it and always uses the frame bytes.
        /// </summary>
        private void TimeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedItem = e.AddedItems[0].ToString();
            switch (selectedItem)
            {
                case "電腦":
                    time_source = false;
                    break;
                case "裝置":
                    time_source = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets how many displayed readings pass per stored row. Measurement_Data_List acts only on
        /// 1, 10, 30 and 60. The control is locked once connected, so the value stays fixed during
        /// a connection.
        /// </summary>
        private void CycleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedItem = e.AddedItems[0].ToString();
            switch (selectedItem)
            {
                case "1秒":
                    save_cycle = 1;
                    break;
                case "10秒":
                    save_cycle = 10;
                    break;
                case "30秒":
                    save_cycle = 30;
                    break;
                case "60秒":
                    save_cycle = 60;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// After opening Bluetooth settings, it waits a fixed five seconds and then calls Reset,
        /// whether or not the user has finished there.
        /// </summary>
        private async void BluetoothButton_Click(object sender, RoutedEventArgs e)
        {

            await Launcher.LaunchUriAsync(new Uri("ms-settings:bluetooth"));
            await Task.Delay(TimeSpan.FromSeconds(5));
            Reset();
        }

        /// <summary>
        /// A file must be chosen before connecting. With an empty file name box the picker opens
        /// instead, and the user has to click connect again afterwards.
        /// </summary>
        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {

            if (String.IsNullOrWhiteSpace(TextBox_File.Text))
            {
                Log_List("請先建立新檔");
                // The picker is not awaited, and no connection is attempted after it closes.
                File_Create_PickerAsync();
            }
            else
            {

                if (DevicesListBox.SelectedItem != null)
                {
                    // Gets the DeviceInformation of the selected item from the DevicesListBox
                    DeviceInformation deviceInfo = DevicesListBox.SelectedItem as DeviceInformation;
                    // Clicking the ConnectButton invokes a call to 'InitializeServiceAsync()', passing in the selected RegisteredDevice
                    InitializeServiceAsync(deviceInfo);
                }
                else
                {
                    Log_List("請從列表中選擇一個裝置");
                }
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Save_File chooses between saving and resetting from the mode and the number of rows.
            Save_File();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        // 當記憶體匯出滿了時
        private void Button_Switch_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the mode by reading the shown mode text, not function_select, and any other
            // text falls back to measurement. This changes only the layout and the frame routing;
            // the save methods write the header for the current mode and model again.
            if (TextBox_Mode.Text == "記憶體資料匯出")
            {
                function_select = false;
                TextBox_Mode.Text = "即時量測";
                ComboBox_Time_Source.Visibility = Visibility.Visible;
                ComboBox_Save_Cycle.Visibility = Visibility.Visible;
                Date_Time_SP.Visibility = Visibility.Visible;
                SpO2_SP.Visibility = Visibility.Visible;
                Heart_Rate_SP.Visibility = Visibility.Visible;
                SpO2_Alarm_SP.Visibility = Visibility.Visible;
                HR_Alarm_SP.Visibility = Visibility.Visible;
                SaveButton.Visibility = Visibility.Visible;
                if (!device_model)
                {
                    ACT_SP.Visibility = Visibility.Visible;
                }
                else
                {
                    ACT_SP.Visibility = Visibility.Collapsed;
                }
            }
            else if(TextBox_Mode.Text == "即時量測")
            {
                function_select = true;
                TextBox_Mode.Text = "記憶體資料匯出";
                ComboBox_Time_Source.Visibility = Visibility.Collapsed;
                ComboBox_Save_Cycle.Visibility = Visibility.Collapsed;
                Date_Time_SP.Visibility = Visibility.Collapsed;
                SpO2_SP.Visibility = Visibility.Collapsed;
                Heart_Rate_SP.Visibility = Visibility.Collapsed;
                SpO2_Alarm_SP.Visibility = Visibility.Collapsed;
                HR_Alarm_SP.Visibility = Visibility.Collapsed;
                SaveButton.Visibility = Visibility.Collapsed;
                ACT_SP.Visibility = Visibility.Collapsed;
            }
            else
            {
                function_select = false;
                TextBox_Mode.Text = "即時量測";
                ComboBox_Time_Source.Visibility = Visibility.Visible;
                ComboBox_Save_Cycle.Visibility = Visibility.Visible;
                Date_Time_SP.Visibility = Visibility.Visible;
                SpO2_SP.Visibility = Visibility.Visible;
                Heart_Rate_SP.Visibility = Visibility.Visible;
                SpO2_Alarm_SP.Visibility = Visibility.Visible;
                HR_Alarm_SP.Visibility = Visibility.Visible;
                SaveButton.Visibility = Visibility.Visible;
                if (!device_model)
                {
                    ACT_SP.Visibility = Visibility.Visible;
                }
                else
                {
                    ACT_SP.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Adds a timestamped line and keeps the list at ten entries: the 11th addition makes 11,
        /// and the oldest is removed to return to 10. It scrolls to the newest line only while
        /// there are ten or fewer entries.
        /// </summary>
        private void Log_List(string str)
        {
            DateTime nowDateTime = DateTime.Now;
            String nowStr = nowDateTime.ToString("yyyy/MM/dd HH:mm:ss");
            ListBox_Log.Items.Add(" " + nowStr + " — " + str);
            if (ListBox_Log.Items.Count > 10)
            {
                ListBox_Log.Items.RemoveAt(0);
            }
            else
            {
                ListBox_Log.ScrollIntoView(ListBox_Log.Items[ListBox_Log.Items.Count - 1]);
            }
        }

        private void Button_Path_Click(object sender, RoutedEventArgs e)
        {
            File_Create_PickerAsync();
        }

        /// <summary>
        /// Creates the CSV file and writes only the three prefix bytes and the header, with no line
        /// break after it. Rows are added later by Measure_DataAsync or Memory_DataAsync, which
        /// rewrite the whole file. The header depends on the mode and model chosen at the time of
        /// picking.
        /// </summary>
        private async void File_Create_PickerAsync()
        {
            FileSavePicker savePicker = new FileSavePicker();
            savePicker.SuggestedStartLocation = PickerLocationId.Desktop;

            // Dropdown of file types the user can save the file as
            savePicker.FileTypeChoices.Add("CSV (逗號分隔值)", new List<string>() { ".csv" });

            // Default file name if the user does not type one in or select a file to replace
            DateTime nowDateTime = DateTime.Now;
            // The suggested name is the current time in the pattern
            // year-month-day_hour.minute.second. It uses dots because colons are not allowed in
            // Windows file names.
            string nowStr = nowDateTime.ToString("yyyy-MM-dd_HH.mm.ss");
            savePicker.SuggestedFileName = nowStr;

            file = await savePicker.PickSaveFileAsync();
            // file has just been replaced, so the old name goes until the new file is ready;
            // a cancelled pick leaves file null and the box empty.
            TextBox_File.Text = "";

            if (file != null)
            {
                // Prevent updates to the remote version of the file until
                // we finish making changes and call CompleteUpdatesAsync.
                CachedFileManager.DeferUpdates(file);

                // Writing the file name as the initial content is a placeholder. It is cut off and
                // replaced by the header below.
                await FileIO.WriteTextAsync(file, file.Name);

                // Let Windows know that we're finished changing the file so
                // the other app can update the remote version of the file.
                // Completing updates may require Windows to ask for user input.
                FileUpdateStatus status = await CachedFileManager.CompleteUpdatesAsync(file);

                if (status == FileUpdateStatus.Complete)
                {
                    TextBox_File.Text = file.Name;


                    IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.ReadWrite);
                    stream.Size = 0;
                    IOutputStream output = stream.GetOutputStreamAt(0);
                    using (var dataWriter = new DataWriter(output))
                    {
                        if (!function_select)
                        {
                            if (!device_model)
                            {
                                // The same three bytes come before the header in every file this
                                // page writes.
                                dataWriter.WriteBytes(new Byte[] { 0xEF, 0xBB, 0xBF });
                                dataWriter.WriteString("日期,時間,血氧濃度,心率,ACT,血氧濃度過低,心率過高,心率過低");
                            }
                            else
                            {
                                dataWriter.WriteBytes(new Byte[] { 0xEF, 0xBB, 0xBF });
                                dataWriter.WriteString("日期,時間,血氧濃度,心率,血氧濃度過低,心率過高,心率過低");
                            }

                        }
                        else
                        {
                            if (!device_model)
                            {
                                dataWriter.WriteBytes(new Byte[] { 0xEF, 0xBB, 0xBF });
                                dataWriter.WriteString("日期,時間,血氧濃度,心率,ACT");
                            }
                            else
                            {
                                dataWriter.WriteBytes(new Byte[] { 0xEF, 0xBB, 0xBF });
                                dataWriter.WriteString("日期,時間,血氧濃度,心率");
                            }

                        }
                        // StoreAsync commits the DataWriter buffer to the stream, and FlushAsync
                        // then flushes the output stream before the writer and stream are
                        // disposed.
                        await dataWriter.StoreAsync();
                        
                        await output.FlushAsync();
                    }
                    stream.Dispose();

                    Log_List("檔案已建立: " + file.Name);

                }
                else
                {
                    MessageDialog CannotCreateFile = new MessageDialog("無法建立目錄或文件。", "檔案建立失敗");
                    await CannotCreateFile.ShowAsync();
                }
            }
            else
            {
                Log_List("取消建立新檔");
            }
        }
        
        /// <summary>
        /// Stores one row out of every save_cycle rows offered. cycle_count counts up and the row
        /// is stored when the count equals save_cycle. Example: with 10, the 10th, 20th and 30th
        /// offered rows are stored; with 1, every row is. Readings shown as measuring never reach
        /// this method, so they are not counted.
        /// </summary>
        private void Measurement_Data_List(string str)
        {
            // cycle_count is a byte; Set_Default sets it back to 0.
            cycle_count++;
            switch (save_cycle)
            {
                case 1:
                    if(cycle_count == 1)
                    {
                        cycle_count = 0;
                        dataList.Add(str);
                        TextBox_Count.Text = dataList.Count.ToString();
                    }
                    break;
                case 10:
                    if (cycle_count == 10)
                    {
                        cycle_count = 0;
                        dataList.Add(str);
                        TextBox_Count.Text = dataList.Count.ToString();
                    }
                    break;
                case 30:
                    if (cycle_count == 30)
                    {
                        cycle_count = 0;
                        dataList.Add(str);
                        TextBox_Count.Text = dataList.Count.ToString();
                    }
                    break;
                case 60:
                    if (cycle_count == 60)
                    {
                        cycle_count = 0;
                        dataList.Add(str);
                        TextBox_Count.Text = dataList.Count.ToString();
                    }
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Collects memory rows. dataList is rebuilt each time as the distinct rows of
        /// dataList_Temp, so a row that arrives twice is counted once. When a frame numbered 1
        /// arrives, Memory_DataAsync writes the file, after logging a mismatch if the distinct
        /// count differs from Memory_NO_First.
        /// </summary>
        private void Memory_Data_List(string str)
        {
            
            dataList_Temp.Add(str);
            

            // The first row of an export logs the expected count taken from the first frame.
            if (dataList_Temp.Count == 1)
            {
                Log_List("記憶體中有 " + Memory_NO_First + " 筆紀錄");
            }

            // Distinct compares whole row text, so two records with the same time and values are
            // also merged into one.
            dataList = dataList_Temp.Distinct().ToList();
            TextBox_Count.Text = dataList.Count.ToString();

            // By the time a row gets here, Memory_Data_Parse has already cleared isFirst.
            if (!isFirst)
            {
                // Example: if the first frame is numbered 50, 50 rows are expected. When number 1
                // arrives with 50 distinct rows the file is written; with 48 the mismatch is
                // logged and the file is written anyway.
                if (Memory_NO == 1 && dataList.Count == Memory_NO_First)
                {
                    Memory_DataAsync();
                }
                else if (Memory_NO == 1 && dataList.Count != Memory_NO_First)
                {
                    Log_List("收到的資料筆數不正確");
                    Memory_DataAsync();
                }
            }
        }

        /// <summary>
        /// Writes every measurement row and ends the session. The timer is stopped and the service
        /// released before the file is opened, so notifications stop even if the write then fails.
        /// Any exception shows one dialog with confirm and reset. Success calls Set_Default, which
        /// clears dataList, and then shows a done dialog.
        /// </summary>
        private async void Measure_DataAsync()
        {
            // With no picked file, nothing happens, not even a log line.
            if (file != null)
            {
                bool saveFailed = false;
                Log_List("檔案儲存中，請稍候...");
                try
                {
                    if (dispatcherTimer != null)
                    {
                        dispatcherTimer.Stop();
                        dispatcherTimer = null;
                    }
                    RMreader = null;
                    RMservice?.Dispose();
                    RMservice = null;
                    // The file is emptied and rewritten from position 0, so nothing of a longer
                    // earlier content stays after the new content.
                    IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.ReadWrite);
                    stream.Size = 0;
                    IOutputStream output = stream.GetOutputStreamAt(0);
                    using (var dataWriter = new DataWriter(output))
                    {
                        for (int i = 0; i < dataList.Count; i++)
                        {
                            if (i == 0)
                            {
                                if (!device_model)
                                {
                                    dataWriter.WriteBytes(new Byte[] { 0xEF, 0xBB, 0xBF });
                                    // The header is written together with the first row. With an
                                    // empty dataList the file is left empty, but Save_File only
                                    // calls this when rows exist.
                                    dataWriter.WriteString("日期,時間,血氧濃度,心率,ACT,血氧濃度過低,心率過高,心率過低" + "\n" + dataList[i]);
                                }
                                else
                                {
                                    dataWriter.WriteBytes(new Byte[] { 0xEF, 0xBB, 0xBF });
                                    dataWriter.WriteString("日期,時間,血氧濃度,心率,血氧濃度過低,心率過高,心率過低" + "\n" + dataList[i]);
                                }

                            }
                            else
                            {
                                // Rows are joined with "\n", and the last row has no line break
                                // after it.
                                dataWriter.WriteString("\n" + dataList[i]);
                            }
                        }
                        await dataWriter.StoreAsync();
                        await output.FlushAsync();
                    }
                    stream.Dispose();
                }
                catch
                {
                    saveFailed = true;
                }

                if (saveFailed)
                {
                    MessageDialog cannotSave = new MessageDialog("程式無法存取檔案，因為檔案正由另一個程序使用。" + "\n" + "檔案名稱: " + file.Name, "檔案無法存取");
                    cannotSave.Commands.Add(new UICommand("確認", new UICommandInvokedHandler(this.Cannot_Access_CommandInvokedHandler)));
                    cannotSave.Commands.Add(new UICommand("重置", new UICommandInvokedHandler(this.Cannot_Access_CommandInvokedHandler)));

                    cannotSave.DefaultCommandIndex = 0;
                    cannotSave.CancelCommandIndex = 1;

                    await cannotSave.ShowAsync();
                }
                else
                {
                    Log_List("檔案儲存成功");
                    // Set_Default runs before the dialog, so the page is already reset while the
                    // message is on screen.
                    Set_Default();

                    MessageDialog saveCompleted = new MessageDialog("檔案儲存成功。", "完成");
                    await saveCompleted.ShowAsync();
                }
            }
        }


        //檔案無法訪問時的事件處理程序
        private void Cannot_Access_CommandInvokedHandler(IUICommand command)
        {
            // 重置
            if (command.Label == "重置")
            {
                // Only the reset command acts. Confirm leaves dataList and the file name box as
                // they are.
                Set_Default();
            }
        }

        /// <summary>
        /// Writes the memory export once. isSaved is set before writing, so later frames numbered 1
        /// that reach Memory_Data_List do not start a second write. A failure sets it back to
        /// false, which lets the save choice in Reset try again.
        /// </summary>
        private async void Memory_DataAsync()
        {
            if (file != null && !isSaved)
            {
                
                Log_List("檔案儲存中，請稍候...");
                try
                {

                    if (dispatcherTimer != null)
                    {
                        dispatcherTimer.Stop();
                        dispatcherTimer = null;
                    }
                    RMreader = null;
                    RMservice?.Dispose();
                    RMservice = null;
                    isSaved = true;
                    IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.ReadWrite);
                    stream.Size = 0;
                    IOutputStream output = stream.GetOutputStreamAt(0);
                    using (var dataWriter = new DataWriter(output))
                    {
                        for (int i = 0; i < dataList.Count; i++)
                        {
                            if (i == 0)
                            {
                                if (!device_model)
                                {
                                    dataWriter.WriteBytes(new Byte[] { 0xEF, 0xBB, 0xBF });
                                    dataWriter.WriteString("日期,時間,血氧濃度,心率,ACT" + "\n" + dataList[i]);
                                }
                                else
                                {
                                    dataWriter.WriteBytes(new Byte[] { 0xEF, 0xBB, 0xBF });
                                    dataWriter.WriteString("日期,時間,血氧濃度,心率" + "\n" + dataList[i]);
                                }

                            }
                            else
                            {
                                dataWriter.WriteString("\n" + dataList[i]);
                            }

                        }
                        await dataWriter.StoreAsync();
                        await output.FlushAsync();
                    }
                    stream.Dispose();
                    
                }
                catch
                {
                    isSaved = false;
                    MessageDialog cannotSave = new MessageDialog("程式無法存取檔案，因為檔案正由另一個程序使用。" + "\n" +
                                                                 "檔案名稱: " + file.Name,
                                                                 "檔案無法存取");
                    cannotSave.Commands.Add(new UICommand("確認", new UICommandInvokedHandler(this.Cannot_Access_CommandInvokedHandler)));
                    cannotSave.Commands.Add(new UICommand("重置", new UICommandInvokedHandler(this.Cannot_Access_CommandInvokedHandler)));

                    cannotSave.DefaultCommandIndex = 0;
                    cannotSave.CancelCommandIndex = 1;

                    await cannotSave.ShowAsync();
                }
                

                // isSaved is true here only when the write completed, since the catch sets it back
                // to false.
                if (isSaved)
                {
                    Log_List("檔案儲存成功");
                    Set_Default();

                    MessageDialog saveCompleted = new MessageDialog("記憶體資料匯出完成。", "完成");
                    await saveCompleted.ShowAsync();
                }
            }
        }
        
        /// <summary>
        /// In measurement mode with rows, it saves. With no rows, and always in memory mode, it
        /// goes through Reset, which asks before discarding any memory rows.
        /// </summary>
        private void Save_File()
        {
            if (!function_select)
            {
                if (dataList.Count != 0)
                {
                    Measure_DataAsync();
                }
                else
                {
                    Reset();
                }
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Asks before discarding rows, offering save or reset. Reset is the cancel command, so
        /// Escape discards the rows. With no rows it resets at once. Memory mode uses its own
        /// handler so that saving writes the memory format.
        /// </summary>
        private async void Reset()
        {
            // 如果列表中有資料則顯示存檔和重置
            if (!function_select) // 裝置量測
            {
                if (dataList.Count != 0)
                {
                    MessageDialog msgbox = new MessageDialog("測量記錄尚未存檔，您確定要重置嗎？", "警告");
                    msgbox.Commands.Add(new UICommand("存檔", new UICommandInvokedHandler(this.Measure_Confirm_Reset_CommandInvokedHandler)));
                    msgbox.Commands.Add(new UICommand("重置", new UICommandInvokedHandler(this.Measure_Confirm_Reset_CommandInvokedHandler)));

                    msgbox.DefaultCommandIndex = 0;
                    msgbox.CancelCommandIndex = 1;

                    await msgbox.ShowAsync();
                }
                else
                {
                    Set_Default();
                }
            }
            else // 記憶體資料匯出
            {
                if (dataList.Count != 0)
                {
                    MessageDialog msgbox = new MessageDialog("記憶體資料尚未存檔，您確定要重置嗎？", "警告");
                    msgbox.Commands.Add(new UICommand("存檔", new UICommandInvokedHandler(this.Memory_Confirm_Reset_CommandInvokedHandler)));
                    msgbox.Commands.Add(new UICommand("重置", new UICommandInvokedHandler(this.Memory_Confirm_Reset_CommandInvokedHandler)));

                    msgbox.DefaultCommandIndex = 0;
                    msgbox.CancelCommandIndex = 1;

                    await msgbox.ShowAsync();
                }
                else
                {
                    Set_Default();
                }
            }
        }

        // 如果通過“保存並重置”確定，則顯示存檔或重置按鈕
        private void Measure_Confirm_Reset_CommandInvokedHandler(IUICommand command)
        {
            // 存檔
            if (command.Label == "存檔")
            {
                Measure_DataAsync();
            }
            // 重置
            else if (command.Label == "重置")
            {
                Set_Default();
            }
        }

        // 如果通過“保存並重置”確定，則顯示存檔或重置按鈕
        private void Memory_Confirm_Reset_CommandInvokedHandler(IUICommand command)
        {
            // 存檔
            if (command.Label == "存檔")
            {
                Memory_DataAsync();
            }
            // 重置
            else if (command.Label == "重置")
            {
                Set_Default();
            }
        }

        /// <summary>
        /// Returns the page to its idle state: flags and counters go back to their start values, a
        /// new device search starts, the log and rows are emptied, controls are enabled, the timer
        /// stops and the service is released. The file name box is cleared but the file field keeps
        /// the last file; since BtnConnect_Click checks the box, a new file must be picked before
        /// the next connection. function_select, device_model, time_source and save_cycle are kept.
        /// </summary>
        private void Set_Default()
        {

            deviceConnectionState = false;

            isCorrect = false;

            isFirst = true;

            isSaved = false;

            wrong_model = false;

            cycle_count = 0;

            measure_error_count = 0;

            memory_error_count = 0;

            Memory_NO = 0;

            Memory_NO_First = 0;

            hexString = string.Empty;
            
            PairedDevices();

            // 清理資料和列表
            TextBox_File.Text = "";

            ListBox_Log.Items.Clear();
            dataList.Clear();
            dataList_Temp.Clear();

            // 啟用按鈕
            BtnConnect.IsEnabled = true;
            BluetoothButton.IsEnabled = true;
            Button_Switch.IsEnabled = true;
            Button_Picker.IsEnabled = true;
            ComboBox_Device_Model.IsEnabled = true;
            ComboBox_Time_Source.IsEnabled = true;
            ComboBox_Save_Cycle.IsEnabled = true;
            ResetButton.IsEnabled = true;

            // 重設計時器狀態並釋放資源
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }

            // 重設連線，當藍牙裝置路徑更改或裝置連線到該主機時管理連線
            RMreader = null;
            RMservice?.Dispose();
            RMservice = null;

            // Clear_UI also turns the connection badge gray.
            Clear_UI();


        }

        // UI文字全清空
        private void Clear_UI()
        {
            ShowButtonGray();

            TextBox_Year.Text = "";
            TextBox_Month.Text = "";
            TextBox_Day.Text = "";
            TextBox_Hour.Text = "";
            TextBox_Minute.Text = "";
            TextBox_Second.Text = "";

            TextBox_SPO2.Text = "";
            TextBox_Pulse_Rate.Text = "";

            // Clears the ACT box whatever the model, unlike the error path of Measure_UI_Update,
            // which touches it only for SA300.
            TextBox_ACT.Text = "";

            // The count goes back to "0", as at start-up.
            TextBox_Count.Text = "0";

            SPO2_Alarm.Content = "";
            SPO2_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(96, 255, 255, 255));

            HR_Alarm.Content = "";
            HR_Alarm.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(96, 255, 255, 255));
        }

        // 按鈕文字為"裝置未連結"，改為"裝置已連線"
        private void ShowButtonGreen()
        {
            // Changes the badge only while it reads not connected, so a steady stream of frames
            // does not create a new brush each time. ShowButtonGray sets the exact text this
            // comparison looks for.
            if (ConnectState.Content.ToString().Equals("裝置未連線"))
            {
                ConnectState.Content = "裝置已連線";
                ConnectState.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 80, 200, 60));
            }
        }

        // 按鈕文字改為"裝置未連結"
        private void ShowButtonGray()
        {
            ConnectState.Content = "裝置未連線";
            ConnectState.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(96, 255, 255, 255));
        }
    }
}
