using System;
using System.Windows;
using Gst;

namespace Melmevo.WPF.Video
{
	/// <summary>
	/// A bin whose chain of elements ends in sinks that can be swapped while the pipeline is paused.
	/// </summary>
	internal abstract class SinkBin : Bin
	{
		/// <summary>
		/// Takes the <paramref name="current"/> sink out of the bin and puts the <paramref name="replacement"/> in its place,
		/// linked after <paramref name="upstream"/>.
		/// </summary>
		/// <param name="upstream">The element of the bin that feeds the sink.</param>
		/// <param name="current">The sink in the bin now, or null for none.</param>
		/// <param name="replacement">The new sink, or null for none.</param>
		/// <returns>The <paramref name="replacement"/>.</returns>
		protected Element ReplaceSink(Element upstream, Element current, Element replacement)
		{
			// Unlinked before removal, then added before linking, because linked elements must
			// share the same bin.
			if (current != null)
			{
				Unlink(upstream, current);
				this.Remove(current);
			}

			if (replacement != null)
			{
				this.Add(replacement);
				Link(upstream, replacement);
			}

			// Returned so callers can store the new sink in one statement; null leaves no sink.
			return replacement;
		}
	}

	/// <summary>
	/// The audio end of a <see cref="VideoChannel"/>'s pipeline: a volume control followed by the audio sink of the
	/// <see cref="AudioMode"/>.
	/// </summary>
	internal class AudioBin : SinkBin
	{
		/// <summary>
		/// The volume control ("volume" element).
		/// </summary>
		private readonly Element volume;

		/// <summary>
		/// The audio sink.
		/// </summary>
		private Element sink;

		/// <summary>
		/// Creates a new instance of the <see cref="AudioBin"/> class, playing through the sink of <see cref="VideoPlayer.AudioMode"/>.
		/// </summary>
		public AudioBin()
		{
			// Unity gain and unmuted until changed.
			this.volume = ElementFactory.Make("volume");
			this.volume["volume"] = 1.0;
			this.volume["mute"] = false;
			this.Add(this.volume);
			// Builds the first sink; the sink is still null here, so nothing is removed.
			this.AudioMode = VideoPlayer.AudioMode;
		}

		/// <summary>
		/// Sets the audio mode, replacing the audio sink; <see cref="AudioMode.Auto"/> takes the mode of <see cref="VideoPlayer.AudioMode"/>.
		/// </summary>
		public AudioMode AudioMode
		{
			set
			{
				// Any mode other than DirectSound, including an Auto global mode, gives
				// autoaudiosink; the chosen mode is not stored, so there is no getter.
				AudioMode mode = value == AudioMode.Auto ? VideoPlayer.AudioMode : value;
				Element replacement = ElementFactory.Make(mode == AudioMode.DirectSound ? "directsoundsink" : "autoaudiosink");
				Element previous = this.sink;
				this.sink = this.ReplaceSink(this.volume, previous, replacement);
				// Disposed only after it is out of the bin.
				previous?.Dispose();
			}
		}

		/// <summary>
		/// Gets or sets whether the audio is muted.
		/// </summary>
		public bool IsMuted
		{
			get => (bool)this.volume["mute"];
			set => this.volume["mute"] = value;
		}

		/// <summary>
		/// Gets or sets the volume (1 = unchanged).
		/// </summary>
		public double Volume
		{
			get => (double)this.volume["volume"];
			set => this.volume["volume"] = value;
		}

		/// <summary>
		/// Releases the elements of the bin.
		/// </summary>
		public override void Dispose()
		{
			this.volume.Dispose();
			// The sink is always set, since the constructor assigns one.
			this.sink.Dispose();
			base.Dispose();
		}
	}

	/// <summary>
	/// The video end of a <see cref="VideoChannel"/>'s pipeline: a text overlay followed by a tee feeding the sinks of the
	/// windowed and the full-screen <see cref="VideoScreen"/>.
	/// </summary>
	internal class VideoBin : SinkBin
	{
		/// <summary>
		/// The textoverlay "halignment" values (left 0, center 1, right 2) by <see cref="HorizontalAlignment"/>
		/// (Left, Center, Right, Stretch).
		/// </summary>
		private static readonly int[] horizontalAlignments = { 0, 1, 2, 1 };

		/// <summary>
		/// The textoverlay "valignment" values (bottom 1, top 2, center 4) by <see cref="VerticalAlignment"/>
		/// (Top, Center, Bottom, Stretch).
		/// </summary>
		private static readonly int[] verticalAlignments = { 2, 4, 1, 4 };

		/// <summary>
		/// The text overlay ("textoverlay" element).
		/// </summary>
		private readonly Element textOverlay;

		/// <summary>
		/// Splits the video to the sinks ("tee" element).
		/// </summary>
		private readonly Element tee;

		/// <summary>
		/// The sink of the windowed screen.
		/// </summary>
		private Element windowedVideoSink;

		/// <summary>
		/// The sink of the full-screen screen.
		/// </summary>
		private Element fullScreenVideoSink;

		/// <summary>
		/// Creates a new instance of the <see cref="VideoBin"/> class, with the text overlay off and no sinks.
		/// </summary>
		public VideoBin()
		{
			this.textOverlay = ElementFactory.Make("textoverlay");
			// Silent passes the video through without drawing text until the overlay is enabled.
			this.textOverlay["silent"] = true;
			this.textOverlay["text"] = string.Empty;
			this.textOverlay["font-desc"] = string.Empty;
			// The tables are indexed by enum value: Center (1) gives halignment 1 and Bottom (2)
			// gives valignment 1.
			this.textOverlay["halignment"] = horizontalAlignments[(int)HorizontalAlignment.Center];
			this.textOverlay["valignment"] = verticalAlignments[(int)VerticalAlignment.Bottom];
			this.tee = ElementFactory.Make("tee");
			this.Add(this.textOverlay, this.tee);
			Link(this.textOverlay, this.tee);
		}

		/// <summary>
		/// Gets or sets the sink of the windowed screen, or null for none.
		/// </summary>
		public Element WindowedVideoSink
		{
			get => this.windowedVideoSink;
			// Each setter replaces only its own branch of the tee and leaves the other sink
			// linked.
			set => this.windowedVideoSink = this.ReplaceSink(this.tee, this.windowedVideoSink, value);
		}

		/// <summary>
		/// Gets or sets the sink of the full-screen screen, or null for none.
		/// </summary>
		public Element FullScreenVideoSink
		{
			get => this.fullScreenVideoSink;
			set => this.fullScreenVideoSink = this.ReplaceSink(this.tee, this.fullScreenVideoSink, value);
		}

		/// <summary>
		/// Gets or sets whether the text is overlaid on the video.
		/// </summary>
		public bool IsTextOverlayEnabled
		{
			get => !(bool)this.textOverlay["silent"];
			set => this.textOverlay["silent"] = !value;
		}

		/// <summary>
		/// Gets or sets the font of the overlaid text, as a Pango font description (e.g. "Sans 15").
		/// </summary>
		public string TextOverlayFont
		{
			get => (string)this.textOverlay["font-desc"];
			set => this.textOverlay["font-desc"] = value;
		}

		/// <summary>
		/// Gets or sets the overlaid text.
		/// </summary>
		public string TextOverlayText
		{
			get => (string)this.textOverlay["text"];
			set => this.textOverlay["text"] = value;
		}

		/// <summary>
		/// Gets or sets the horizontal alignment of the overlaid text (<see cref="HorizontalAlignment.Stretch"/> centres it).
		/// </summary>
		public HorizontalAlignment TextOverlayHorizontalAlignment
		{
			// Stretch shares Center's value and IndexOf returns the first match, so Stretch reads
			// back as Center.
			get => (HorizontalAlignment)Array.IndexOf(horizontalAlignments, (int)this.textOverlay["halignment"]);
			set => this.textOverlay["halignment"] = horizontalAlignments[(int)value];
		}

		/// <summary>
		/// Gets or sets the vertical alignment of the overlaid text (<see cref="VerticalAlignment.Stretch"/> centres it).
		/// </summary>
		public VerticalAlignment TextOverlayVerticalAlignment
		{
			// Stretch shares Center's value, so it reads back as Center.
			get => (VerticalAlignment)Array.IndexOf(verticalAlignments, (int)this.textOverlay["valignment"]);
			set => this.textOverlay["valignment"] = verticalAlignments[(int)value];
		}

		/// <summary>
		/// Releases the elements of the bin; the sinks belong to their screens.
		/// </summary>
		public override void Dispose()
		{
			// The sinks are not disposed here because their screens own them.
			this.textOverlay.Dispose();
			this.tee.Dispose();
			base.Dispose();
		}
	}

	/// <summary>
	/// A test source followed by its caps filter, as one element to put into the gap sources of a composition.
	/// </summary>
	internal class SourceBin : Bin
	{
		/// <summary>
		/// Creates a new instance of the <see cref="SourceBin"/> class.
		/// </summary>
		/// <param name="source">The test source.</param>
		/// <param name="capsFilter">The caps filter constraining the source.</param>
		public SourceBin(Element source, Element capsFilter)
		{
			// Both are added before linking, since linking needs a shared bin.
			this.Add(source, capsFilter);
			Link(source, capsFilter);
		}
	}
}
