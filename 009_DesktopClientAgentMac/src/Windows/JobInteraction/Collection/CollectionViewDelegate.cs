/*
 * Collection view flow-layout delegate that wraps a caller-supplied callback. Job item controllers
 * call SelectionChanged after toggling a model, which runs that callback.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace DesktopClient.Agent.Mac.Windows.JobInteraction.Collection
{
    public class CollectionViewDelegate : NSCollectionViewDelegateFlowLayout
    {
        private readonly Action _onSelectionChanged;

        public CollectionViewDelegate(Action onSelectionChanged) 
        {
            _onSelectionChanged = onSelectionChanged;
		}

        public void SelectionChanged()
        {
            _onSelectionChanged();
        }
    }
}
