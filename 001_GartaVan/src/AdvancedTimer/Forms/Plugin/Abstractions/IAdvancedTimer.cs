/*
 * Timer contract: InitTimer takes the interval, the handler to raise and an auto-reset flag; the
 * other members start, stop and inspect it.
 */
using System;

namespace AdvancedTimer.Forms.Plugin.Abstractions
{
	public interface IAdvancedTimer
	{
		void InitTimer(int interval,EventHandler e, bool autoReset); 	
		void StartTimer();
		void StopTimer();
		bool IsTimerEnabled { get; }
		int Interval { get; set; }
	}
}
