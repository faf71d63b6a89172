/*
 * Event data for a file click, carrying an integer Type.
 */
using Meldaro.Enums;
using System;
using Xamarin.Forms;

namespace Meldaro.Events
{
    public class FileClickEventArgs : EventArgs
    {
        public int Type { get; set; }
    }
}
