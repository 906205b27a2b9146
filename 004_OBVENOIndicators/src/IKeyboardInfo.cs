/*
 * Exposes the pressed key as WPF key event arguments.
 */
using System.Windows.Input;

namespace OBVENO.Indicators
{
	public interface IKeyboardInfo
	{
		KeyEventArgs PressedKey { get; }
	}
}
