using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;

namespace TORLEVO.Enterprise {
	public static class ProcessExtensions {
		public static IEnumerable<Process> GetChildProcesses(this Process process) {
			List<Process> childProcesses = new List<Process>();

			if (null != process) {
				// Matches direct children only; an empty result yields an empty list.
				ManagementObjectSearcher processSearcher = new ManagementObjectSearcher(string.Format("Select * From Win32_Process Where ParentProcessID={0}", process.Id));
				foreach(ManagementObject obj in processSearcher.Get()) {
					try {
						childProcesses.Add(Process.GetProcessById(Convert.ToInt32(obj["ProcessID"])));
					} catch (ArgumentException) {
						// The process exited after the query returned it; skip it.
					}
				}
			}

			return childProcesses;
		}

		public static IEnumerable<Process> GetDescendantProcesses(this Process process) {
			List<Process> allChildProcesses = new List<Process>();

			#region Step1: Get immediate child processes into the output list
			if (null != process) {
				allChildProcesses.AddRange(process.GetChildProcesses());
				#endregion

				// Step2: Collect all OTHER child processes (not immediate), index of 'i' plus one and smaller than the list length.
				// Note: This a while loop will iterate from 'i' = (list count - 1) down to 'i' == 0; when 'i == 0' it is the last
				//       iteration, as 0--;<0 is true and the loop will not iterate again.
				int i = allChildProcesses.Count;
				// Only indices captured before the loop are visited; descendants appended during
				// iteration already include their whole subtrees, so revisiting them would add
				// duplicates.
				while (0 <= --i) {
					allChildProcesses.AddRange(allChildProcesses[i].GetDescendantProcesses());
				}
			}

			return allChildProcesses;
		}

		public static bool KillDescendantProcesses(this Process process) {
			if (null == process) {
				Dbg.ErrorTrace("ArgumentNullException: the 'this' argument 'process' may not be null.");
				return false;
			}

			var hasKilledProcesses = false;

			// Copied into a list so the WMI queries run once and indices stay stable while
			// killing.
			List<Process> toKill = new List<Process>( process.GetDescendantProcesses() );
			int toKillCount = toKill.Count;
			Dbg.DebugTrace("( {0} ) There {3} {1} {2} to kill.", process.Id, toKillCount, (1 == toKillCount) ? "descendant" : "descendants", (1 == toKillCount) ? "is" : "are");

			int i = toKillCount;
			// Walks from the end of the list, so the deepest descendants, added last, are killed
			// before the processes that started them.
			while (0 <= --i) {
				Process descendant = toKill[i];
				try {
					if (!descendant.HasExited) {
						Dbg.DebugTrace("([{0}].Id={1}).Kill()", i, descendant.Id);
						descendant.Kill();
						// Waits without a timeout, so one process that never exits blocks the rest
						// of the loop.
						descendant.WaitForExit();
						hasKilledProcesses = true;
					}
				} catch (Exception e) {
					Dbg.ReportException(e, "KillDescendantProcesses( {0} ) [{1}].Id == {2}", process.Id, i, descendant.Id);

					// A thread abort is rethrown so it is not swallowed along with ordinary kill
					// failures.
					if (Dbg.ContainsThreadAbortException(e))
						throw;
				}
			}

			return hasKilledProcesses;
		}
	}
}
