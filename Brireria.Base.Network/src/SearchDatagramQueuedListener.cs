namespace Brireria.Base.Network;

/// <summary>
/// 搜索监听
/// </summary>
/// <param name="sn">Sn</param>
/// <param name="ipAddress">Ip</param>
/// <param name="receivedAtUtc">要搜到的消息时间</param>
public delegate void SearchDatagramQueuedListener(string sn, string ipAddress,DateTime receivedAtUtc);
