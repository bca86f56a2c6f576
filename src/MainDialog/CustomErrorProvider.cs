#region Using directives

using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace SELLELOR.Applications.MainDialog
{
	/// <summary>
	/// The application's ErrorProvider, registered in the container of the form that shows it.
	/// </summary>
	public class CustomErrorProvider : ErrorProvider
	{
		public CustomErrorProvider(IContainer container) : base(container)
		{
		}
	}
}
