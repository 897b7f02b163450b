/*
 * Keeps one process-wide UDP discovery engine that sends search requests to devices and turns
 * their JSON replies into device models for a caller-supplied listener. The private constructor
 * opens the UDP client and hands it two callbacks: SearchListener for replies and
 * RecordUdpDatagramReceived for receive times. StartSearchTimer stores the listener, runs one
 * search at once and then repeats it on a PeriodicTimer until its token is cancelled, either by a
 * later StartSearchTimer or by StopSearchTimer. Each round sends a general search request and also
 * probes every address in the shared _ips set, which callers edit through the Add and Remove
 * methods. Per-serial receive times are kept apart from the address set so other code can read
 * them for offline checks.
 */
using Brireria.Base.Log;
using Brireria.Base.Network;
using Brireria.Base.Network.Udp;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.DiscoveryDevice;
using brireria.Core.Device.Util;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace brireria.Core.Device.Discovery
{
    /// <summary>
    /// 设备探测类
    /// 负责管理设备发现的生命周期和队列
    /// </summary>
    public class DeviceDiscovery : IDisposable
    {
        #region 成员变量

        /// <summary>
        /// Created lazily by Instance; _syncRoot guards the creation so that concurrent first calls
        /// build only one object.
        /// </summary>
        private static DeviceDiscovery? _deviceDiscovery;
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Default period in milliseconds between search rounds when StartSearchTimer is given no
        /// interval.
        /// </summary>
        private const int SEARCH_TIMERS_INTERVAL = 3000;

        /// <summary>
        /// Port that search requests and per-address probes are sent to.
        /// </summary>
        private const int TERMINAL_LISTEN_PORT = 16601;
        /// <summary>
        /// Preferred local listening port; the constructor falls back to port 0 when this one is
        /// already taken.
        /// </summary>
        private const int HAND_LISTEN_PORT = 16600;

        private readonly NetUdpClient _netUdpClient;
        private DeviceDiscoveryListener _deviceDiscoveryListener;
        /// <summary>
        /// _searchTimer and _cts belong to the current search loop. StartSearchTimer replaces both,
        /// and cancelling _cts ends the loop, which then disposes its timer.
        /// </summary>
        private PeriodicTimer? _searchTimer;
        private CancellationTokenSource? _cts;
        // Watchdog expiry must be based on the last received datagram for each device, not when the periodic scan started.
        private readonly ConcurrentDictionary<string, DateTime> _lastUdpDatagramReceivedAtBySn = new();

        #endregion 成员变量

        #region 单例
        /// <summary>
        /// 获取实例。
        /// </summary>
        public static DeviceDiscovery Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops a
                // thread that waited on the lock from building a second instance.
                if (_deviceDiscovery == null)
                {
                    lock (_syncRoot)
                    {
                        if (_deviceDiscovery == null)
                        {
                            _deviceDiscovery = new DeviceDiscovery();
                        }
                    }
                }
                return _deviceDiscovery;
            }
        }

        /// <summary>
        /// 实际 UDP 搜索监听端口（与监听失败时的 <c>NetUdpClient</c> 端口一致，而非静态默认 16600）。
        /// </summary>
        public int UdpSearchListenerPort { get; set; }

        #endregion 单例

        #region ips

        /// <summary>
        /// Addresses probed one by one on each search round. Only the keys matter, because both add
        /// methods store 0 as the value.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _ips = new ConcurrentDictionary<string, byte>();

        /// <summary>
        /// 获取当前搜索设备的 IP 列表
        /// </summary>
        public HashSet<string> Ips => new HashSet<string>(_ips.Keys);

        /// <summary>
        /// 判断指定 IP 是否已在当前搜索时间窗口内收到过设备 UDP 回包。
        /// </summary>
        public bool ContainsIp(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip))
            {
                return false;
            }

            // True exactly when the address was added through AddSearchIps or AddSearchIpRange and
            // not removed since; a blank string returns false before any lookup.
            return _ips.ContainsKey(ip);


        }

        /// <summary>
        /// 记录某个设备最近一次收到 UDP 搜索回包的时间，并始终保留最新时间，用于终端下线判断。
        /// </summary>
        public void RecordUdpDatagramReceived(string sn, string ipAddress, DateTime receivedAtUtc)
        {
            // A blank serial or DateTime.MinValue is ignored, so an unset timestamp never becomes
            // the last-seen time.
            if (string.IsNullOrWhiteSpace(sn) || receivedAtUtc == DateTime.MinValue)
            {
                return;
            }

            // On an existing entry the later time wins. If T+5s is stored and a late callback
            // brings T+3s, T+5s stays, so out-of-order callbacks never move the time backwards.
            _lastUdpDatagramReceivedAtBySn.AddOrUpdate(sn, receivedAtUtc, (_, oldValue) => receivedAtUtc > oldValue ? receivedAtUtc : oldValue);
        }

        /// <summary>
        /// 获取某个设备最近一次收到 UDP 搜索回包的时间，用于判断是否已经超过终端下线超时。
        /// </summary>
        public bool TryGetLastUdpDatagramReceivedAt(string sn, out DateTime receivedAtUtc)
        {
            if (string.IsNullOrWhiteSpace(sn))
            {
                // On a blank serial the out value is DateTime.MinValue, the same value the
                // recording side refuses to store.
                receivedAtUtc = DateTime.MinValue;
                return false;
            }

            return _lastUdpDatagramReceivedAtBySn.TryGetValue(sn, out receivedAtUtc);
        }

        /// <summary>
        /// 清理某个设备在当前 UDP 搜索时间窗口内的最近接收记录；在上线或标记离线后继续执行下一轮搜索。
        /// </summary>
        public void ClearUdpDatagramReceived(string sn)
        {
            if (string.IsNullOrWhiteSpace(sn))
            {
                return;
            }

            // After removal, TryGetLastUdpDatagramReceivedAt returns false for this serial until a
            // new reply is recorded.
            _lastUdpDatagramReceivedAtBySn.TryRemove(sn, out _);
        }

        #endregion ips

        #region ctor + common
        private DeviceDiscovery()
        {
            // If the preferred port is busy, 0 is passed instead. The port actually bound is
            // whatever Start returns, and GetUseDefaultUdpSearchListenerPort compares against that
            // stored value.
            int port = NetworkHelper.IsUdpPortInUse(HAND_LISTEN_PORT) ? 0 : HAND_LISTEN_PORT;
            // These two callbacks are the only link from incoming datagrams back to this object.
            _netUdpClient = new NetUdpClient(new UdpPackageConvert(), port, SearchListener, RecordUdpDatagramReceived);
            UdpSearchListenerPort = _netUdpClient.Start(port);
        }

        /// <summary>
        /// _searchLogSnDic counts replies per serial_address key between debug summaries.
        /// _logPrintLock guards it together with _searchLogPrintTime.
        /// </summary>
        private readonly Dictionary<string, int> _searchLogSnDic = new Dictionary<string, int>();
        private DateTime _searchLogPrintTime = DateTime.UtcNow;
        private readonly object _logPrintLock = new object();

        /// <summary>
        /// 搜索结果监听方法
        /// getSearchIteam
        /// </summary>
        /// <param name="res">返回JSON数据</param>
        private void SearchListener(string res, string ipAddress)
        {
            // Read once, so StopSearchTimer clearing the field meanwhile cannot null it mid-reply.
            var deviceDiscoveryListener = _deviceDiscoveryListener;
            // Without a listener the reply is logged as an error and dropped, which is the case
            // after StopSearchTimer.
            if (deviceDiscoveryListener != null)
            {
                var resultModel = iJsonConvert.DeserializeObject<Model.Device.SearchResultDeviceModel>(res);
                // A reply that does not deserialize into the search result model is logged and
                // skipped, and the listener is not called.
                if (resultModel == null)
                {
                    NLogHelper.LogError("SearchListener 搜索返回数据不匹配 " + res);
                    return;
                }

                var deviceModel = DeviceModelConvert.DeviceModelBySearch(resultModel, ipAddress);

                deviceDiscoveryListener.Invoke(deviceModel);
                SearchLogPrint(deviceModel.Sn, ipAddress);
            }
            else
            {
                NLogHelper.LogError("SearchListener _deviceDiscoveryListener is null " + res);
            }
        }

        /// <summary>
        /// 定时搜索
        /// </summary>
        private void SearchTimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The general search request goes out first, and then each address in a snapshot
                // of _ips is probed. ToList copies the keys, so edits to the set during a round do
                // not affect that round.
                _netUdpClient.RequestSearch(TERMINAL_LISTEN_PORT);
                _netUdpClient.SearchSingleIPs(_ips.Keys.ToList(), TERMINAL_LISTEN_PORT);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that one failed round does not stop later
                // rounds.
                NLogHelper.LogError("SearchTimerElapsed search exception ", ex);
            }
        }


        /// <summary>
        /// 获取本对象的监听端口是否与默认一致。
        /// 禁用后（<seealso cref="GetUseDefaultUdpSearchListenerPort"/>）使用随机可用端口。
        /// </summary>
        public bool GetUseDefaultUdpSearchListenerPort()
        {
            // True only when the bound port equals the preferred one. It is therefore false after
            // the constructor fell back to port 0 or after a restart on another port.
            return UdpSearchListenerPort == HAND_LISTEN_PORT;
        }

        /// <summary>
        /// 重启UDP客户端监听指定的端口
        /// </summary>
        /// <param name="port"></param>
        public void RestartUdpListener(int port)
        {
            // The stored port is replaced by whatever Restart returns, which keeps
            // GetUseDefaultUdpSearchListenerPort in step with the real listener.
            UdpSearchListenerPort = _netUdpClient.Restart(port);
        }

        /// <summary>
        /// 启动定时自动搜索设备（使用PeriodicTimer，保证周期稳定，不受搜索耗时影响；提供可取消的循环）
        /// </summary>
        public async Task StartSearchTimer(DeviceDiscoveryListener deviceDiscoveryListener, double interval = SEARCH_TIMERS_INTERVAL)
        {
            // The listener is swapped before the old loop is cancelled, so replies arriving during
            // the switch already reach the new listener.
            _deviceDiscoveryListener = deviceDiscoveryListener;
            // 结束上一轮：取消并释放旧的 PeriodicTimer 与 CancellationTokenSource
            if (_cts != null)
            {
                try
                {
                    //https://learn.microsoft.com/en-us/dotnet/api/system.threading.cancellationtokensource.cancelasync?view=net-10.0
                    await _cts.CancelAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError("StartSearchTimer cancel old timer error", ex);
                }
                finally
                {
                    // The finally block runs even when cancelling throws, so the old timer and
                    // token source are released before they are replaced.
                    _searchTimer?.Dispose();
                    _cts.Dispose();
                }
            }

            _cts = new CancellationTokenSource();
            var cancellationToken = _cts.Token;

            // interval is in milliseconds; the default of 3000 gives one round every 3 seconds
            // after the immediate one.
            _searchTimer = new PeriodicTimer(TimeSpan.FromMilliseconds(interval));

            //立即执行一次，然后按固定间隔后重复

            try
            {
                // The first round runs synchronously here, so a search goes out at once instead of
                // after the first tick.
                SearchTimerElapsed(null, null);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("StartSearchTimer initial search error", ex);
            }

            // The loop is started without being awaited, so StartSearchTimer returns once the
            // first round has been sent while the ticks continue in the background.
            RunSearchLoopAsync(_searchTimer, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// 定时器循环 https://stackoverflow.com/a/76409291/10873797
        /// </summary>
        private async Task RunSearchLoopAsync(PeriodicTimer timer, CancellationToken cancellationToken)
        {
            try
            {
                // WaitForNextTickAsync returns false once the timer is disposed and throws
                // OperationCanceledException when the token is cancelled; either case ends the
                // loop.
                while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
                {
                    try
                    {
                        SearchTimerElapsed(null, null);
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError($"RunSearchLoopAsync search error", ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"RunSearchLoopAsync unexpected error", ex);
            }
            finally
            {
                // Each loop disposes the timer it was given, so a stopped or replaced loop
                // releases its own timer.
                timer?.Dispose();
            }
        }

        /// <summary>
        /// 停止定时器查询
        /// </summary>
        public void StopSearchTimer()
        {
            // Cancelling ends the running loop. Clearing the listener means later replies are only
            // logged.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
            _deviceDiscoveryListener = null;
        }

        /// <summary>
        /// 添加单个或者多个IP
        /// </summary>
        public void AddSearchIps(List<string> ips)
        {
            if (ips == null || ips.Count == 0)
            {
                return;
            }

            foreach (var ip in ips)
            {
                // Blank entries are skipped. TryAdd ignores addresses that are already present, so
                // duplicates do no harm.
                if (string.IsNullOrWhiteSpace(ip))
                {
                    continue;
                }
                _ips.TryAdd(ip, 0);
            }
        }
        /// <summary>
        /// 添加IP范围内的所有IP到搜索列表中
        /// </summary>
        /// <param name="startIp">起始IP，格式为xxx.xxx.xxx.xxx</param>
        /// <param name="endIp">结束话，格式为xxx.xxx.xxx.xxx</param>
        public void AddSearchIpRange(string startIp, string endIp)
        {
            // The range is expanded by GetIpsByRange, so an invalid start adds nothing and a
            // missing or malformed end adds only the start address.
            var ips = GetIpsByRange(startIp, endIp);
            if (ips.Count == 0)
            {
                return;
            }

            foreach (var ip in ips)
            {
                _ips.TryAdd(ip, 0);
            }
        }

        /// <summary>
        /// 删除搜索指定列表中的IP
        /// </summary>
        /// <param name="ips"></param>
        public void RemoveSearchIps(List<string> ips)
        {
            if (ips == null || ips.Count == 0)
            {
                return;
            }

            foreach (var ip in ips)
            {
                // TryRemove ignores addresses that are not in the set.
                _ips.TryRemove(ip, out _);
            }
        }

        /// <summary>
        /// 精准搜索
        /// </summary>
        public void StartSearchByIps(DeviceDiscoveryListener deviceDiscoveryListener, string startIp, string endIp)
        {
            // This one-off probe writes the shared listener field, so it also replaces any
            // listener set by StartSearchTimer; it leaves _ips unchanged.
            _deviceDiscoveryListener = deviceDiscoveryListener;
            _netUdpClient.SearchSingleIPs(GetIpsByRange(startIp, endIp), TERMINAL_LISTEN_PORT);
        }

        /// <summary>
        /// Only the last octet varies. The first three parts come from startIp, and endIp
        /// contributes only its last number: a.b.c.10 to x.y.z.12 gives a.b.c.10, a.b.c.11 and
        /// a.b.c.12. A start greater than the end, or a non-numeric last part, gives an empty list.
        /// </summary>
        private static List<string> GetIpsByRange(string startIp, string endIp)
        {
            if (string.IsNullOrWhiteSpace(startIp))
            {
                return new List<string>();
            }

            var startParts = startIp.Split('.');
            if (startParts.Length != 4)
            {
                return new List<string>();
            }

            if (string.IsNullOrWhiteSpace(endIp))
            {
                return new List<string> { startIp };
            }

            var endParts = endIp.Split('.');
            if (endParts.Length != 4)
            {
                return new List<string> { startIp };
            }

            var ips = new List<string>();
            var prefix = $"{startParts[0]}.{startParts[1]}.{startParts[2]}.";

            if (int.TryParse(startParts[3], out var start) && int.TryParse(endParts[3], out var end))
            {
                for (int i = start; i <= end; i++)
                {
                    ips.Add($"{prefix}{i}");
                }
            }

            return ips;
        }

        public void Dispose()
        {
            // Disposal stops the search loop and clears the listener through StopSearchTimer.
            this.StopSearchTimer();
        }

        private void SearchLogPrint(string sn, string ip)
        {
            var snIp = sn + "_" + ip;
            lock (_logPrintLock)
            {
                // Within 15 seconds of the last summary, each reply increments the count for its
                // serial_address key. The first reply after that window instead writes one debug
                // line listing each key as SN_ip#count, clears the tally and starts a new window.
                if (DateTime.UtcNow.Subtract(_searchLogPrintTime).TotalSeconds < 15)
                {
                    if (_searchLogSnDic.TryGetValue(snIp, out var value))
                    {
                        _searchLogSnDic[snIp] = value + 1;
                    }
                    else
                    {
                        _searchLogSnDic.TryAdd(snIp, 1);
                    }
                }
                else
                {
                    _searchLogPrintTime = DateTime.UtcNow;
                    var snStrs = _searchLogSnDic.Select(x => $"{x.Key}#{x.Value}").ToList();
                    _searchLogSnDic.Clear();
                    NLogHelper.LogDebug(LogModuleType.Device, "UDP 搜索设备 SN：" + string.Join(",", snStrs));
                }
            }
        }
        #endregion
    }
}
