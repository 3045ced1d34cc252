/*
 * A drop-down-only combo box whose Requested index accepts only values from 0 to MaxIndex. With
 * MaxIndex 2, setting 3 reports an error and keeps the previous value, which starts at -1.
 */
using System.Windows.Forms;


	class MyComboBox : ComboBox {
		private int requested;
		public int MaxIndex;
		public bool WriteRegisters;
		public bool UseText;

		public MyComboBox() {
			Margin = Padding.Empty;
			DropDownStyle = ComboBoxStyle.DropDownList;
			requested = -1;
			WriteRegisters = true;
			UseText = false;
			MaxIndex = 0;
		}

		public int Requested {
			get {
				return requested;
			}
			set {
				if (value >= 0 && value <= MaxIndex)
					requested = value;
				else {
					mainProgram.reportError(string.Format("{0} Value ({1}) is out of range.", Name, value));
				}
			}
		}
	}
