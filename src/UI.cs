/*
 * Ties a control's Enabled property to the shared Controller's IsBusy value, either directly or
 * inverted, and provides an expandable converter whose text is empty.
 */
namespace UIHelpers
{
	using System.ComponentModel;
	using System.Globalization;
	using System.Windows.Forms;
	public static class UI
	{
		public static void SetIsBusyEnabledBinding(global::System.Windows.Forms.Control control)
		{
			var binding = new global::System.Windows.Forms.Binding("Enabled", global::Controller.Instance, "IsBusy", false, DataSourceUpdateMode.OnPropertyChanged);
			control.DataBindings.Add(binding);
		}

		public static void SetIsBusyDisabledBinding(global::System.Windows.Forms.Control control)
		{
			var binding = new global::System.Windows.Forms.Binding("Enabled", global::Controller.Instance, "IsBusy", false, DataSourceUpdateMode.OnPropertyChanged);
			// Format inverts the value on its way to Enabled, so a busy controller (IsBusy true)
			// disables the control.
			binding.Format += (sender, e) => e.Value = !(bool) e.Value;
			control.DataBindings.Add(binding);
		}

		internal class EmptyStringPropertyGridConverter : ExpandableObjectConverter
		{
			/// <summary>
			/// Ignores all of its arguments, so the expandable object shows no summary text.
			/// </summary>
			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, global::System.Type destType)
			{
				return string.Empty;
			}
		}
	}
}
