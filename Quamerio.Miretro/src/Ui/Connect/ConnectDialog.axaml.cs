/*
 * Code-behind for a connect dialog that keeps typing focus in the type code text box while the
 * user picks suggestions. It subscribes to the view model's focus request, copies a chosen
 * suggestion into the view model, closes the suggestion popup on Enter, and closes it before
 * running the connect command. The view model is read from DataContext each time, and handlers do
 * nothing when it is missing or of another type.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

namespace Quamerio.Miretro.Ui.Connect;

public partial class ConnectDialog : UserControl
{
    /// <summary>
    /// 连接对话框 Code-Behind。
    /// </summary>
    public ConnectDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 当前 ViewModel。
    /// </summary>
    private ConnectDialogViewModel? ViewModel => DataContext as ConnectDialogViewModel;

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (DataContext is ConnectDialogViewModel vm)
        {
            // The handler is attached to each view model that becomes the DataContext.
            vm.RequestFocusTextBox += ViewModelOnRequestFocusTextBox;
        }
    }

    private void ViewModelOnRequestFocusTextBox(object? sender, EventArgs e)
    {
        // Posting queues the focus and caret change on the UI thread, so it runs after the current
        // event handling rather than inside it.
        Dispatcher.UIThread.Post(() =>
        {
            TypeCodeTextBox.Focus();
            if (TypeCodeTextBox.Text != null)
            {
                // Puts the caret after the last character; for text "AB12" the index becomes 4.
                TypeCodeTextBox.CaretIndex = TypeCodeTextBox.Text.Length;
            }
        });
    }

    /// <summary>
    /// TypeCode 候选列表选择改变时，填充文本框。
    /// </summary>
    private void TypeCodeListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox listBox && listBox.SelectedItem != null)
        {
            if (DataContext is ConnectDialogViewModel vm)
            {
                var selectedItem = listBox.SelectedItem as Quamerio.Miretro.Networking.TypeCodes.TypeCodeItem;
                // If the selected item is not a TypeCodeItem, the current TypeCode is passed back,
                // so the value stays unchanged.
                vm.SelectTypeCode(selectedItem?.TypeCode ?? vm.TypeCode);
                
                if (TypeCodeTextBox.Text != null)
                {
                    TypeCodeTextBox.CaretIndex = TypeCodeTextBox.Text.Length;
                    TypeCodeTextBox.Focus(); // 保持焦点在输入框
                }
                
                // 清除 ListBox 的选择状态，以便下次可以继续搜索
                listBox.SelectedItem = null;
            }
        }
    }

    /// <summary>
    /// TypeCodeTextBox 键盘事件：回车时关闭弹窗。
    /// </summary>
    private void TypeCodeTextBox_OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        // 回车时关闭弹窗
        if (e.Key == Key.Enter)
        {
            ViewModel.IsTypeCodePopupOpen = false;
            // Marking the key handled stops other handlers from also processing this Enter press.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Connect 按钮点击：关闭弹窗后执行连接。
    /// </summary>
    private void OnConnectClicked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            // The popup is closed first, then the connect command runs.
            ViewModel.IsTypeCodePopupOpen = false;
            ViewModel.ConnectCommand.Execute(null);
        }
    }
}
