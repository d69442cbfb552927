/*
 * Adds nothing to ContentControl, so it hosts one piece of content like its base.
 */
using System.Windows;
using System.Windows.Controls;

namespace Q.Editor.Views
{
    public class PopupBorder : ContentControl
    {
        
    }
}
