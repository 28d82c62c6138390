/*
 * Abstracts a WPF message box so callers get the clicked button's result.
 */
using System.Windows;

public interface IMessageDialog
{
    MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton buttons, MessageBoxImage image);
}
