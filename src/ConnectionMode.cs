/// <summary>
/// 연결 모드
/// </summary>
public enum ConnectionMode
{
	Networked,
	Standalone
}
