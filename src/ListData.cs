using System;
using System.Diagnostics;
using Bytes = System.Byte[];

	public class ListData
	{
		public const int RowCount = 32;
		public DataRow[] Rows = null;

		private static int instantionCount = 0;

		public ListData() {
			instantionCount++;
			
			System.Diagnostics.Debug.Assert(true);
			// The array holds RowCount null slots; rows are not created here.
			Rows = new DataRow[RowCount];
		}
	}
