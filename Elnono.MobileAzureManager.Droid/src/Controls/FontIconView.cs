/*
 * A TextView whose typeface is loaded from a font asset, so glyphs in its text can serve as icons.
 * Constructors that get an attribute set read the iconFont attribute and load that asset, while
 * the code-only constructors keep the default font until SetCustomFont is called. FontColor stores
 * a color and applies it straight away as the text color.
 */
using Android.Runtime;
using Android.Util;
using Android.Widget;
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;

namespace Elnono.MobileAzureManager.Droid.Controls
{
	public class FontIconView : TextView 
	{
		private Android.Graphics.Color _fontColor;

		protected FontIconView (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public FontIconView (Context context) : base (context) 
		{
		}

		public FontIconView (Context context, IAttributeSet attrs) : base (context, attrs) 
		{
			Init (context, attrs);
		}

		public FontIconView (Context context, IAttributeSet attrs, int defStyleAttr) : base (context, attrs, defStyleAttr)
		{
			Init (context, attrs);
		}

		public FontIconView (Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base (context, attrs, defStyleAttr, defStyleRes)
		{
			Init (context, attrs);
		}

		private void Init (Context context, IAttributeSet attrs)
		{
			TypedArray a = context.ObtainStyledAttributes (attrs, Resource.Styleable.CustomFonts);
			string fontName = a.GetString (Resource.Styleable.CustomFonts_iconFont);
			SetCustomFont (fontName);
			// Recycle hands the TypedArray back for reuse, so it must come after the last read.
			a.Recycle ();
		}

		public Android.Graphics.Color FontColor {
			get { return _fontColor; }
			set {
				// The value given is an actual colour and is stored as it is.
				_fontColor = value;
				SetFontColor ();
			}
		}

		public void SetCustomFont (String asset)
		{
			Typeface tf;
			try {
				tf = Typeface.CreateFromAsset (Context.Assets, asset);

			} catch (Exception e) {
				// A missing or unreadable asset is only logged, and the view keeps the typeface it
				// already had.
				Dalveno.Logger.LogError ("FontIconView", string.Format ("Could not get Typeface: {0} Error: {1}", asset, e));
				return;
			}

			if (tf == null)
				return;

			// Carries the current bold or italic style over to the new typeface, and falls back to
			// style 0 when no typeface is set yet.
			int style = 0;
			if (Typeface != null) {
				style = (int) Typeface.Style;
			}

			SetTypeface (tf, (TypefaceStyle)style);
		}


		private void SetFontColor ()
		{
			SetTextColor (_fontColor);
		}

	}
}
