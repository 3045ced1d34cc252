using System;
using System.Diagnostics;

	public class ListData
	{
		public const int RowCount = 32;
		public DataRow[] Rows = null;

		private static int instantiationCount = 0;

		public ListData() {
			instantiationCount++;

			// DataRow is a struct, so the array holds RowCount zeroed rows.
			Rows = new DataRow[RowCount];
		}
	}
