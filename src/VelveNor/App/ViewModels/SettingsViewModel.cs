/*
 * Mirrors the stored application settings as bindable properties for a settings tab, and copies
 * values between the settings service's current object and the UI on demand. The toolkit's source
 * generator turns each private field into an observable property and each command method into a
 * command. Edits stay in these properties until Save copies them into the service's current
 * object, persists it and announces the theme. Loading or resetting copies the other way and
 * discards unsaved edits. The two copy methods must list the same pairs, because several property
 * names differ from their stored names.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelveNor.App.Helpers;
using VelveNor.App.Services.Settings;

namespace VelveNor.App.ViewModels
{
    /// <summary>シェルの設定タブ用 ViewModel。</summary>
    public partial class SettingsViewModel : ObservableObject
    {
        /// <summary>
        /// Supplies Current, Save and ResetToDefault; Current is read afresh on every load and save
        /// rather than cached in a field.
        /// </summary>
        private readonly ISettingsService _settings;

        /// <summary>UI テーマ（Light / Dark / System）。</summary>
        [ObservableProperty] private string _theme = "Light";

        /// <summary>新規タブ既定文字コード。</summary>
        [ObservableProperty] private string _defaultEncoding = "UTF-8";

        /// <summary>既定でタイムスタンプ表示。</summary>
        [ObservableProperty] private bool _showTimestampDefault = true;

        /// <summary>既定で自動スクロール。</summary>
        [ObservableProperty] private bool _autoScrollDefault = true;

        /// <summary>ログバッファ上限行数。</summary>
        [ObservableProperty] private int _maxLogLineCount = 5000;

        /// <summary>ログフォルダ。</summary>
        [ObservableProperty] private string _logFolderPath = string.Empty;

        /// <summary>未切断時に終了確認。</summary>
        [ObservableProperty] private bool _confirmBeforeExitIfConnected = true;

        /// <summary>TCP 既定ホスト。</summary>
        [ObservableProperty] private string _tcpDefaultHost = "127.0.0.1";

        /// <summary>TCP 既定ポート。</summary>
        [ObservableProperty] private int _tcpDefaultPort = 23;

        /// <summary>TCP 既定タイムアウト。</summary>
        [ObservableProperty] private int _tcpDefaultTimeout = 5000;

        /// <summary>TCP 自動再接続。</summary>
        [ObservableProperty] private bool _tcpAutoReconnect;

        /// <summary>TCP サーバ既定ポート。</summary>
        [ObservableProperty] private int _tcpServerDefaultPort = 5000;

        /// <summary>TCP サーバ受信エコー。</summary>
        [ObservableProperty] private bool _tcpServerEcho;

        /// <summary>UDP ローカルポート。</summary>
        [ObservableProperty] private int _udpLocalPort = 5001;

        /// <summary>UDP 送信先既定ホスト。</summary>
        [ObservableProperty] private string _udpRemoteHost = "127.0.0.1";

        /// <summary>UDP 送信先既定ポート。</summary>
        [ObservableProperty] private int _udpRemotePort = 5002;

        /// <summary>シリアル既定ボーレート。</summary>
        [ObservableProperty] private int _serialBaud = 9600;

        /// <summary>シリアルデータビット。</summary>
        [ObservableProperty] private int _serialDataBits = 8;

        /// <summary>シリアルストップビット。</summary>
        [ObservableProperty] private string _serialStopBits = "One";

        /// <summary>シリアルパリティ。</summary>
        [ObservableProperty] private string _serialParity = "None";

        /// <summary>シリアルハンドシェイク。</summary>
        [ObservableProperty] private string _serialHandshake = "None";

        /// <summary>ファイルログ有効。</summary>
        [ObservableProperty] private bool _enableFileLogging;

        /// <summary>日付別ログファイル。</summary>
        [ObservableProperty] private bool _dailyLogFile = true;

        /// <summary>エクスポート拡張子。</summary>
        [ObservableProperty] private string _exportFormatDefault = "TXT";

        /// <summary>エクスポート時に HEX 併記。</summary>
        [ObservableProperty] private bool _includeHexInExport;

        /// <summary>テーマ変更時に App へ通知する。</summary>
        public event System.EventHandler<string>? ThemeChanged;

        /// <summary>コンストラクタ。</summary>
        public SettingsViewModel(ISettingsService settings)
        {
            _settings = settings;
            // Overwrites the field initializer values at once, so those literals are seen only
            // before this call completes.
            LoadFromCurrentImpl();
        }

        /// <summary>テーマ一覧。</summary>
        public IReadOnlyList<string> Themes => ["Light", "Dark", "System"];

        /// <summary>文字コード一覧。</summary>
        public IReadOnlyList<string> Encodings => EncodingHelper.SupportedEncodings;

        /// <summary>エクスポート形式一覧。</summary>
        public IReadOnlyList<string> ExportFormats => ["TXT", "CSV"];

        /// <summary>現在の設定を UI に読み込む。</summary>
        [RelayCommand]
        private void LoadFromCurrent()
        {
            // Re-reading Current throws away any edits made since the last save.
            LoadFromCurrentImpl();
        }

        /// <summary>
        /// Kept apart from the command method so the constructor and Reset can reuse it without
        /// going through the generated command.
        /// </summary>
        private void LoadFromCurrentImpl()
        {
            var s = _settings.Current;
            Theme = s.Theme;
            DefaultEncoding = s.DefaultEncoding;
            ShowTimestampDefault = s.ShowTimestampDefault;
            AutoScrollDefault = s.AutoScrollDefault;
            MaxLogLineCount = s.MaxLogLineCount;
            // A blank or whitespace-only stored path is shown as the standard logs folder. For
            // example, a stored "  " displays FilePathHelper.LogsFolder, and a later Save writes
            // that folder back, so the stored value is no longer blank.
            LogFolderPath = string.IsNullOrWhiteSpace(s.LogFolderPath)
                ? FilePathHelper.LogsFolder
                : s.LogFolderPath;
            ConfirmBeforeExitIfConnected = s.ConfirmBeforeExitIfConnected;

            TcpDefaultHost = s.TcpClient.DefaultHost;
            TcpDefaultPort = s.TcpClient.DefaultPort;
            TcpDefaultTimeout = s.TcpClient.DefaultTimeout;
            // The stored name is AutoReconnectDefault, and Save must map it back the same way.
            TcpAutoReconnect = s.TcpClient.AutoReconnectDefault;

            TcpServerDefaultPort = s.TcpServer.DefaultListenPort;
            TcpServerEcho = s.TcpServer.ServerEchoDefault;

            UdpLocalPort = s.Udp.DefaultLocalPort;
            UdpRemoteHost = s.Udp.DefaultRemoteHost;
            UdpRemotePort = s.Udp.DefaultRemotePort;

            SerialBaud = s.Serial.DefaultBaudRate;
            SerialDataBits = s.Serial.DefaultDataBits;
            SerialStopBits = s.Serial.DefaultStopBits;
            SerialParity = s.Serial.DefaultParity;
            SerialHandshake = s.Serial.DefaultHandshake;

            EnableFileLogging = s.Logging.EnableFileLogging;
            DailyLogFile = s.Logging.DailyLogFile;
            ExportFormatDefault = s.Logging.ExportFormatDefault;
            // The stored name is IncludeHexRepresentation, and Save copies it back under that
            // name.
            IncludeHexInExport = s.Logging.IncludeHexRepresentation;
        }

        /// <summary>設定を保存する。</summary>
        [RelayCommand]
        private void Save()
        {
            // Writes into the object returned by Current rather than building a new one, then asks
            // the service to persist it.
            var s = _settings.Current;
            s.Theme = Theme;
            s.DefaultEncoding = DefaultEncoding;
            s.ShowTimestampDefault = ShowTimestampDefault;
            s.AutoScrollDefault = AutoScrollDefault;
            // Values are written as the properties hold them, with no range checks here, so ports,
            // timeouts and the line limit are stored unchanged.
            s.MaxLogLineCount = MaxLogLineCount;
            s.LogFolderPath = LogFolderPath;
            s.ConfirmBeforeExitIfConnected = ConfirmBeforeExitIfConnected;

            s.TcpClient.DefaultHost = TcpDefaultHost;
            s.TcpClient.DefaultPort = TcpDefaultPort;
            s.TcpClient.DefaultTimeout = TcpDefaultTimeout;
            s.TcpClient.AutoReconnectDefault = TcpAutoReconnect;

            s.TcpServer.DefaultListenPort = TcpServerDefaultPort;
            s.TcpServer.ServerEchoDefault = TcpServerEcho;

            s.Udp.DefaultLocalPort = UdpLocalPort;
            s.Udp.DefaultRemoteHost = UdpRemoteHost;
            s.Udp.DefaultRemotePort = UdpRemotePort;

            s.Serial.DefaultBaudRate = SerialBaud;
            s.Serial.DefaultDataBits = SerialDataBits;
            s.Serial.DefaultStopBits = SerialStopBits;
            s.Serial.DefaultParity = SerialParity;
            s.Serial.DefaultHandshake = SerialHandshake;

            s.Logging.EnableFileLogging = EnableFileLogging;
            s.Logging.DailyLogFile = DailyLogFile;
            s.Logging.ExportFormatDefault = ExportFormatDefault;
            s.Logging.IncludeHexRepresentation = IncludeHexInExport;

            // Runs only after every value is copied, so the data handed to persistence includes
            // all the edits.
            _settings.Save();
            // Raised after every save, even when the theme is unchanged, with the theme name as
            // the event argument.
            ThemeChanged?.Invoke(this, Theme);
        }

        /// <summary>初期値に戻す。</summary>
        [RelayCommand]
        private void Reset()
        {
            // Restores the service's defaults and then reloads, so the properties show those
            // defaults rather than the field initializers. No ThemeChanged is raised here, so
            // listeners learn of the restored theme only on the next Save.
            _settings.ResetToDefault();
            LoadFromCurrentImpl();
        }
    }
}
