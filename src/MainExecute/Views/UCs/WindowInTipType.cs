/*
 * Public enum of three tip kinds, ErrorTip, NormalTip and WaitOkTip, valued 0 to 2.
 */
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute.Views.UCs
{
    public enum WindowInTipType
    {
        ErrorTip,
        NormalTip,
        WaitOkTip
    }
}
