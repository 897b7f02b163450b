namespace Brireria.Base.Network;

/// <summary>
/// 搜索监听
/// </summary>
/// <param name="result">返回搜索到得Sn</param>
/// <param name="ipAddress">返回搜索到得Ip</param>
public delegate void SearchListener(string result,string ipAddress);
