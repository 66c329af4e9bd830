/*
 * Records break positions in the order they are added and hands them out by index, returning -1
 * for an index outside the list.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace OpenXmlTools
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("FD14EAE5-DC82-442E-97CC-C9D0421230C5")]
	[ComVisible(true)]
	public class RunBreakImpl: RunBreak
	{
		private List<int> mBreakPos = new List<int>(0);
		public RunBreakImpl()
		{
		}

		public void AddBreak(int position)
		{
			mBreakPos.Add(position);
		}

		public int GetBreakPos(int i)
		{
			if (i >= 0 && i < mBreakPos.Count) {
				return mBreakPos[i];
			}else {
				return -1;
			}
		}

		public int BreaksCount {
			get { return mBreakPos.Count;}
		}
	}
}
