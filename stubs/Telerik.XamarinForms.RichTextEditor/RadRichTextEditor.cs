// Stand-in for Telerik UI for Xamarin's rich text editor (not served): the editor holds the HTML
// document its source gives, or that the user types, and hands it back as HTML; the caret moves
// as the user types. While the editor is disabled an edit blocker lies over it and reports taps.
// The picture its PickImage handler accepts goes into the document (the toolbar's picture item
// asks for one on a phone; the text screen types plain text and shows no toolbar items).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: InternalsVisibleTo("Xamarin.Forms.Platform.Android")]

namespace Telerik.XamarinForms.RichTextEditor
{
    public class RadRichTextEditor : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(RichTextSource), typeof(RadRichTextEditor),
            propertyChanged: (bindable, oldValue, newValue) => ((RadRichTextEditor)bindable).Html = ((RichTextSource)newValue)?.Html);

        private static readonly BindablePropertyKey SelectionRangePropertyKey = BindableProperty.CreateReadOnly(nameof(SelectionRange), typeof(TextRange), typeof(RadRichTextEditor), null);

        public static readonly BindableProperty SelectionRangeProperty = SelectionRangePropertyKey.BindableProperty;

        public RichTextSource Source
        {
            get => (RichTextSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// The caret, or the selected text.
        /// </summary>
        public TextRange SelectionRange => (TextRange)GetValue(SelectionRangeProperty);

        public EditBlocker EditBlocker { get; } = new EditBlocker();

        /// <summary>
        /// The user asks to insert a picture; a handler answers through the arguments.
        /// </summary>
        public event EventHandler<PickImageEventArgs> PickImage;

        internal void InsertImage(RichTextImageSource image)
        {
            Html += $"<img src=\"data:image/{image.Type.ToString().ToLowerInvariant()};base64,{Convert.ToBase64String(image.Data)}\" />";
        }

        /// <summary>
        /// The document as the user sees it.
        /// </summary>
        internal string Html { get; private set; }

        /// <summary>
        /// The document as HTML; empty when there is none.
        /// </summary>
        public Task<string> GetHtmlAsync()
        {
            return Task.FromResult(Html ?? string.Empty);
        }

        /// <summary>
        /// The user's typing: the text takes the document's place as one paragraph, and the caret
        /// ends after it.
        /// </summary>
        internal void Type(string text)
        {
            Html = $"<p>{WebUtility.HtmlEncode(text)}</p>";
            SetValue(SelectionRangePropertyKey, new TextRange(text.Length, text.Length));
        }

        /// <summary>
        /// Disabling the editor opens its edit blocker.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                EditBlocker.IsOpen = !IsEnabled;
            }
        }
    }

    public class RichTextSource
    {
        internal string Html { get; private set; }

        public static RichTextSource FromString(string html)
        {
            return new RichTextSource { Html = html };
        }

        public static implicit operator RichTextSource(string html) => FromString(html);
    }

    public enum RichTextImageType { Png, Jpeg }

    public class RichTextImageSource
    {
        internal byte[] Data { get; private set; }

        internal RichTextImageType Type { get; private set; }

        public static RichTextImageSource FromStream(Stream stream, RichTextImageType type)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return new RichTextImageSource { Data = memory.ToArray(), Type = type };
            }
        }
    }

    public class PickImageEventArgs : EventArgs
    {
        private readonly RadRichTextEditor _editor;

        internal PickImageEventArgs(RadRichTextEditor editor)
        {
            _editor = editor;
        }

        /// <summary>
        /// The picked picture goes into the document.
        /// </summary>
        public void Accept(RichTextImageSource imageSource)
        {
            _editor.InsertImage(imageSource);
        }

        /// <summary>
        /// No picture was picked; the document stays as it is.
        /// </summary>
        public void Cancel()
        {
        }
    }

    public class TextRange
    {
        public TextRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; }

        public int End { get; }
    }

    /// <summary>
    /// Lies over a disabled editor and tells its handlers when it is tapped, until it is closed.
    /// </summary>
    public class EditBlocker
    {
        public event EventHandler<TapEventArgs> Tapped;

        internal bool IsOpen { get; set; }

        /// <summary>
        /// Closes the blocker from the point (x, y); it opens again when the editor is next
        /// disabled.
        /// </summary>
        public void CloseEditBlocker(double x, double y)
        {
            IsOpen = false;
        }

        internal void Tap()
        {
            if (IsOpen)
            {
                Tapped?.Invoke(this, new TapEventArgs());
            }
        }
    }

    public class TapEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The editor's formatting toolbar. The text screen types plain text, so it shows no items.
    /// </summary>
    public class RadRichTextEditorToolbar : View
    {
        public static readonly BindableProperty RichTextEditorProperty = BindableProperty.Create(nameof(RichTextEditor), typeof(RadRichTextEditor), typeof(RadRichTextEditorToolbar));

        public static readonly BindableProperty AutoGenerateItemsProperty = BindableProperty.Create(nameof(AutoGenerateItems), typeof(bool), typeof(RadRichTextEditorToolbar), true);

        public RadRichTextEditor RichTextEditor
        {
            get => (RadRichTextEditor)GetValue(RichTextEditorProperty);
            set => SetValue(RichTextEditorProperty, value);
        }

        public bool AutoGenerateItems
        {
            get => (bool)GetValue(AutoGenerateItemsProperty);
            set => SetValue(AutoGenerateItemsProperty, value);
        }

        public IList<RichTextEditorToolbarItem> Items { get; } = new List<RichTextEditorToolbarItem>();
    }

    /// <summary>
    /// A toolbar item, or a group of them when it holds items of its own.
    /// </summary>
    public class RichTextEditorToolbarItem : View
    {
        public bool IsOverflowItem { get; set; }

        public string Description { get; set; }

        public IList<RichTextEditorToolbarItem> Items { get; } = new List<RichTextEditorToolbarItem>();
    }

    public class FontFamilyToolbarItem : RichTextEditorToolbarItem { }
    public class FontSizeToolbarItem : RichTextEditorToolbarItem { }
    public class BoldToolbarItem : RichTextEditorToolbarItem { }
    public class ItalicToolbarItem : RichTextEditorToolbarItem { }
    public class UnderlineToolbarItem : RichTextEditorToolbarItem { }
    public class SubscriptToolbarItem : RichTextEditorToolbarItem { }
    public class SuperscriptToolbarItem : RichTextEditorToolbarItem { }
    public class StrikethroughToolbarItem : RichTextEditorToolbarItem { }
    public class AlignLeftToolbarItem : RichTextEditorToolbarItem { }
    public class TextColorToolbarItem : RichTextEditorToolbarItem { }
    public class BulletingToolbarItem : RichTextEditorToolbarItem { }
    public class NumberingToolbarItem : RichTextEditorToolbarItem { }
    public class IndentToolbarItem : RichTextEditorToolbarItem { }
    public class OutdentToolbarItem : RichTextEditorToolbarItem { }
    public class TextFormattingToolbarItem : RichTextEditorToolbarItem { }
    public class ClearFormattingToolbarItem : RichTextEditorToolbarItem { }
    public class AddHyperlinkToolbarItem : RichTextEditorToolbarItem { }
}
