/// <summary>
/// Energy type.
/// </summary>
public enum EnergyType
{
	/// <summary>
	/// Countdown is 0, so an unset EnergyType reads as Countdown.
	/// </summary>
	Countdown,	// 倒计时
	CrossDay	// 跨天计算
}
