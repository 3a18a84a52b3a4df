using System;
using System.Windows.Forms;

namespace RevitToSCAD2012O
{
	/// <summary>
	/// Options for walls whose outline is not planar: a length, a count and whether to split.
	/// OK fills pra from the controls and closes the dialog.
	/// </summary>
	public class Form1 : Form
	{
		public FromForm pra;

		private NumericUpDown len = new NumericUpDown();
		private NumericUpDown cha = new NumericUpDown();
		private CheckBox razbit = new CheckBox();

		/// <summary>
		/// unitSys is Revit's DisplayUnit: 0 metric, 1 imperial.
		/// </summary>
		public Form1(int unitSys)
		{
			Text = "Non-planar walls";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ClientSize = new System.Drawing.Size(260, 130);

			Label lenLabel = new Label();
			lenLabel.Text = unitSys == 1 ? "Length, ft" : "Length, m";
			lenLabel.SetBounds(10, 12, 110, 20);
			len.DecimalPlaces = 3;
			len.Maximum = 100000;
			len.SetBounds(130, 10, 120, 20);

			Label chaLabel = new Label();
			chaLabel.Text = "Count";
			chaLabel.SetBounds(10, 42, 110, 20);
			cha.Maximum = 100000;
			cha.SetBounds(130, 40, 120, 20);

			razbit.Text = "Split";
			razbit.SetBounds(10, 70, 240, 20);

			Button ok = new Button();
			ok.Text = "OK";
			ok.SetBounds(175, 98, 75, 24);
			ok.Click += delegate
			{
				pra.len = (double)len.Value;
				pra.cha = (int)cha.Value;
				pra.razbit = razbit.Checked;
				DialogResult = DialogResult.OK;
			};
			AcceptButton = ok;

			Controls.AddRange(new Control[] { lenLabel, len, chaLabel, cha, razbit, ok });
		}
	}
}
