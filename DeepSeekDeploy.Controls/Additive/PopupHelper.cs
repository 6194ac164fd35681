/*
 * Lets a ComboBox open its drop-down upward when there isn't room below it. Setting
 * EnableSmartPopup to true hooks Loaded, where the template's PART_Popup is found, tagged with its
 * ComboBox and given an Opened handler. Each time the popup opens, the handler waits for an
 * Input-priority dispatcher pass and reads the popup child's rendered height. It compares that
 * height with the space from the ComboBox's bottom edge to the bottom of the work area, then sets
 * Placement and VerticalOffset.
 */
namespace DeepSeekDeploy.Controls.Additive;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

public static class PopupHelper
{
    #region 将ComboBox的下拉框向上或向下 动态修改方向 XAML使用方式:comboxs:PopupHelper.EnableSmartPopup="True"
    public static readonly DependencyProperty EnableSmartPopupProperty =
        DependencyProperty.RegisterAttached("EnableSmartPopup", typeof(bool), typeof(PopupHelper),
            new PropertyMetadata(false, OnEnableSmartPopupChanged));

    public static bool GetEnableSmartPopup(DependencyObject obj) => (bool)obj.GetValue(EnableSmartPopupProperty);
    public static void SetEnableSmartPopup(DependencyObject obj, bool value) => obj.SetValue(EnableSmartPopupProperty, value);

    private static void OnEnableSmartPopupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // 确保组合框已初始化
        if (d is ComboBox comboBox && (bool)e.NewValue)
        {
            // Loaded can fire more than once, so the -= before += below keeps a single Opened
            // handler on the popup.
            comboBox.Loaded += (sender, args) =>
            {
                // 强制应用模板
                comboBox.ApplyTemplate();

                // 获取Popup
                var popup = comboBox.Template.FindName("PART_Popup", comboBox) as Popup;
                if (popup != null)
                {
                    // Tag carries the owner so the shared static Opened handler can tell which
                    // ComboBox to measure.
                    popup.Tag = comboBox;
                    popup.Opened -= Popup_Opened; // 防止重复绑定
                    popup.Opened += Popup_Opened;
                }
            };
        }
    }

    /// <summary>
    /// Returns quietly if the sender is not a Popup or its Tag holds no ComboBox, as for a popup
    /// that the Loaded hook never set up.
    /// </summary>
    private static void Popup_Opened(object sender, EventArgs e)
    {
        if (sender is not Popup popup) return;

        // 从Tag获取所属的ComboBox
        if (popup.Tag is not ComboBox comboBox) return;

        // 延迟一帧确保尺寸计算完成
        popup.Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
        {
            #region "新的方式 - 使用更精确的测量"

            // 计算下拉内容高度（包括阴影和边框）
            double contentHeight = popup.Child?.RenderSize.Height ?? 0;
            // 获取ComboBox在屏幕中的位置
            var comboBoxPosition = comboBox.PointToScreen(new Point(0, comboBox.ActualHeight));
            // PointToScreen gives device pixels and the work area is in DIPs, so the point is
            // scaled first.
            var source = PresentationSource.FromVisual(comboBox);
            // Without a composition target, the device-pixel point is used unscaled.
            if (source?.CompositionTarget != null)
            {
                comboBoxPosition = source.CompositionTarget.TransformFromDevice.Transform(comboBoxPosition);
            }
            // 计算ComboBox下方剩余空间（工作区底边 - ComboBox底部）
            double bottomSpace = SystemParameters.WorkArea.Bottom - comboBoxPosition.Y;

            // 动态设置下拉方向
            if (bottomSpace < contentHeight + 10) // 预留10px安全距离
            {
                // Example: ComboBox bottom at 900, work area bottom at 1040 and content 200 tall
                // gives 140 < 210, so the list opens above. A null or unrendered child counts as
                // height 0, so the list opens below unless the ComboBox sits within 10 of the
                // bottom.
                popup.Placement = PlacementMode.Top;
                popup.VerticalOffset = -5; // 调整上方偏移间距
            }
            else
            {
                popup.Placement = PlacementMode.Bottom;
                popup.VerticalOffset = 5; // 调整下方偏移间距
            }
            #endregion
        });
    }
    #endregion
}
