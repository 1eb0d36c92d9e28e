/*
 * Draws a circle and a checkmark as two stroked shape layers and reveals or hides them by
 * animating each layer's stroke end. ShowCheckmark first puts both layers at their starting state,
 * then either jumps straight to the result or chains the animations. The circle strokes first, its
 * transaction's completion starts the checkmark, and the caller's handler runs when the
 * checkmark's transaction completes. Both paths are built once from the bounds at construction and
 * are not rebuilt on resize.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace DesktopClient.Agent.Mac.UiControls.Buttons;

public class CheckmarkView : NSView
{
	private CAShapeLayer _circleLayer;

	private CAShapeLayer _checkmarkLayer;

	/// <summary>
	/// Seconds per stroke. An animated ShowCheckmark runs two strokes in sequence, so the default
	/// gives 0.4 s in total.
	/// </summary>
	public double AnimationDuration { get; set; } = 0.2;

	public override bool IsFlipped => true;

	/// <summary>
	/// Updated as soon as ShowCheckmark is called, before any animation finishes.
	/// </summary>
	public bool Checked { get; private set; } = true;

	public AnimationCurve AnimationCurve { get; set; }

	public CheckmarkView(CGRect frame)
		: base(frame)
	{
		DoInitSetup();
	}

	public CheckmarkView(nint handle)
		: base(handle)
	{
		DoInitSetup();
	}

	private void DoInitSetup()
	{
		WantsLayer = true;
		// Resolves the dynamic control-text color into a fixed CGColor for the view's appearance
		// at setup time.
		base.EffectiveAppearance.PerformAsCurrentDrawingAppearance(delegate
		{
			_circleLayer = new CAShapeLayer
			{
				LineWidth = 1f,
				FillColor = NSColor.Clear.CGColor,
				StrokeColor = NSColor.ControlText.CGColor,
				Path = CirclePath(),
				StrokeEnd = 1f
			};
			_checkmarkLayer = new CAShapeLayer
			{
				LineWidth = 1f,
				FillColor = NSColor.Clear.CGColor,
				StrokeColor = NSColor.ControlText.CGColor,
				Path = CheckmarkPath(),
				StrokeEnd = 1f
			};
		});
		base.Layer.AddSublayer(_circleLayer);
		base.Layer.AddSublayer(_checkmarkLayer);
	}

	private CGPath CirclePath()
	{
		CGPath path = new CGPath();
		CGPoint center = new CGPoint(CoreGraphics.CGRectExtensions.GetMidX(base.Bounds), CoreGraphics.CGRectExtensions.GetMidY(base.Bounds));
		double radius = Math.Min(base.Bounds.Width, base.Bounds.Height) / 2.0;
		// The sweep from π/2 to 7.853982 radians spans one full turn, so the arc closes on its
		// starting point.
		path.AddArc(center.X, center.Y, (nfloat)radius, (nfloat)Math.PI / 2, 7.853982f, true);
		return path;
	}

	private CGPath CheckmarkPath()
	{
		CGPath path = new CGPath();
		nfloat midX = CoreGraphics.CGRectExtensions.GetMidX(base.Bounds);
		nfloat midY = CoreGraphics.CGRectExtensions.GetMidY(base.Bounds);
		double radius = Math.Min(base.Bounds.Width, base.Bounds.Height) * 0.5;
		// Multiplying by 0.0 makes this zero, so the Y values below are unshifted.
		double verticalOffset = (0.0 - radius) * 0.0;
		// With a 20-point square (mid 10, radius 10), the points are (6,10), (9,14) and (15,7).
		double startX = (double)midX - radius * 0.4;
		double startY = (double)midY - verticalOffset;
		double cornerX = (double)midX - radius * 0.1;
		double cornerY = (double)midY + radius * 0.4 - verticalOffset;
		double endX = (double)midX + radius * 0.5;
		double endY = (double)midY - radius * 0.3 - verticalOffset;
		path.MoveToPoint(new CGPoint(startX, startY));
		path.AddLineToPoint(new CGPoint(cornerX, cornerY));
		path.AddLineToPoint(new CGPoint(endX, endY));
		return path;
	}

	public void ShowCheckmark(bool checkedValue, bool animated, Action completionHandler)
	{
		// Returns without calling the completion handler if the layers were not created.
		if (_circleLayer == null || _checkmarkLayer == null)
		{
			return;
		}
		nfloat targetValue = (checkedValue ? 1f : 0f);
		_checkmarkLayer.Opacity = (float)targetValue;
		_checkmarkLayer.StrokeEnd = ((!checkedValue) ? 1f : 0f);
		_circleLayer.Opacity = (float)targetValue;
		_circleLayer.StrokeEnd = ((!checkedValue) ? 1f : 0f);
		if (!animated)
		{
			base.AlphaValue = targetValue;
			_checkmarkLayer.StrokeEnd = targetValue;
		}
		else
		{
			Action onCircleAnimated = delegate
			{
				AnimateCheckMark(checkedValue, completionHandler);
			};
			// The checkmark starts only from the circle transaction's completion, so the two
			// strokes run one after the other.
			AnimateCircle(checkedValue, onCircleAnimated);
		}
		Checked = checkedValue;
	}

	private void AnimateCheckMark(bool show, Action completionHandler)
	{
		nfloat toValue = (show ? 1f : 0f);
		nfloat fromValue = (show ? 0f : 1f);
		CATransaction.Begin();
		CATransaction.CompletionBlock = completionHandler;
		CABasicAnimation animation = CABasicAnimation.FromKeyPath("strokeEnd");
		animation.From = NSNumber.FromNFloat(fromValue);
		animation.Duration = AnimationDuration;
		// Only From is set, so the animation ends at the model StrokeEnd assigned just below in
		// the same transaction.
		animation.TimingFunction = ((this.AnimationCurve != AnimationCurve.Linear) ? CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut) : CAMediaTimingFunction.FromName(CAMediaTimingFunction.Linear));
		_checkmarkLayer.StrokeEnd = toValue;
		_checkmarkLayer.AddAnimation(animation, null);
		CATransaction.Commit();
	}

	private void AnimateCircle(bool show, Action completionHandler)
	{
		nfloat toValue = (show ? 1f : 0f);
		nfloat fromValue = (show ? 0f : 1f);
		CATransaction.Begin();
		CATransaction.CompletionBlock = completionHandler;
		CABasicAnimation animation = CABasicAnimation.FromKeyPath("strokeEnd");
		animation.RemovedOnCompletion = false;
		animation.From = NSNumber.FromNFloat(fromValue);
		animation.Duration = AnimationDuration;
		animation.TimingFunction = ((this.AnimationCurve != AnimationCurve.Linear) ? CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut) : CAMediaTimingFunction.FromName(CAMediaTimingFunction.Linear));
		_circleLayer.StrokeEnd = toValue;
		_circleLayer.AddAnimation(animation, null);
		CATransaction.Commit();
	}
}
