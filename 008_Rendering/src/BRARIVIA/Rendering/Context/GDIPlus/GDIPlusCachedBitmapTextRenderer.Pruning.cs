using System;
using System.Collections.Generic;
using System.Linq;

namespace BRARIVIA.Rendering.Context.GDIPlus
{
	public partial class GDIPlusCachedBitmapTextRenderer : IDisposable, ITextRenderer
	{
		/// <summary>
		/// Frees every cached image whose Touched flag is unset and clears the flag on the rest.
		/// removedKeys is caller-supplied scratch space that is empty again on return.
		/// </summary>
		private void Prune(List<string> removedKeys)
		{
			foreach (var pair in bitmapCache.SelectMany(hintEntry =>
				hintEntry.Value.SelectMany(alignmentEntry =>
				alignmentEntry.Value.SelectMany(lineAlignmentEntry =>
				lineAlignmentEntry.Value.SelectMany(flagsEntry =>
				flagsEntry.Value.SelectMany(trimmingEntry =>
				trimmingEntry.Value.SelectMany(fontNameEntry =>
				fontNameEntry.Value.SelectMany(fontStyleEntry =>
				fontStyleEntry.Value.SelectMany(sizeEntry =>
				sizeEntry.Value)))))))))
			{
				PruneEntries(pair.Value, removedKeys);
			}
		}

		/// <summary>
		/// Prunes one innermost map of text images.
		/// </summary>
		private static void PruneEntries(Dictionary<string, CachedBitmap> entries, List<string> removedKeys)
		{
			// Keys are collected rather than removed here because changing a dictionary while
			// enumerating it throws.
			foreach (var entry in entries)
			{
				if (!entry.Value.Touched)
				{
					entry.Value.GetBitmap()?.Dispose();
					removedKeys.Add(entry.Key);
				}
				else
				{
					entry.Value.UnTouch();
				}
			}
			
			foreach (var key in removedKeys)
			{
				entries.Remove(key);
			}
			// Cleared per innermost map so keys from one map are never removed from the next.
			removedKeys.Clear();
		}

		/// <summary>
		/// Prune over the sized cache, which has one more level (the layout size) above the text.
		/// </summary>
		private void PruneSized(List<string> removedKeys)
		{
			foreach (var pair in cacheWithSize.SelectMany(hintEntry =>
				hintEntry.Value.SelectMany(alignmentEntry =>
				alignmentEntry.Value.SelectMany(lineAlignmentEntry =>
				lineAlignmentEntry.Value.SelectMany(flagsEntry =>
				flagsEntry.Value.SelectMany(trimmingEntry =>
				trimmingEntry.Value.SelectMany(fontNameEntry =>
				fontNameEntry.Value.SelectMany(fontStyleEntry =>
				fontStyleEntry.Value.SelectMany(sizeEntry =>
				sizeEntry.Value.SelectMany(colorEntry =>
				colorEntry.Value))))))))))
			{
				PruneEntries(pair.Value, removedKeys);
			}
		}

		/// <summary>
		/// Frees every cached text image and empties both caches.
		/// </summary>
		private void CleanResources()
		{
			// The first pass frees the untouched images and untouches the rest, so the second pass
			// frees those too.
			CleanUnusedResources();
			CleanUnusedResources();
			bitmapCache.Clear();
			cacheWithSize.Clear();
		}
	}
}
