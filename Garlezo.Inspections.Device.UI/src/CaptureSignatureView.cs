/*
 * Custom view that captures a finger-drawn signature both as pixels and as points recorded into
 * the SignatureData object the caller passes in. Touch events run through TouchStart, TouchMove
 * and TouchUp. These grow a live Path and append Start, Dragging and End points with coordinates
 * truncated to int. Finished strokes are painted onto an off-screen bitmap that OnSizeChanged
 * allocates, so clearing or exporting works only after the view has been sized.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Bitmap = Android.Graphics.Bitmap;
using Path = Android.Graphics.Path;

using Garlezo.Inspections.Device.Domain.Enums;

using System;
using System.IO;

namespace Garlezo.Inspections.Device.UI
{
  public class CaptureSignatureView : View
  {
    /// <summary>
    /// Moves smaller than this many pixels on both axes are ignored, so jitter adds neither curve
    /// segments nor recorded points.
    /// </summary>
    private const float      TouchTolerance = 4;
    private readonly Path    path;
    private readonly Paint   bitmapPaint;
    private readonly Paint   paint;
    /// <summary>
    /// Holds the finished strokes, while the live stroke stays in path until TouchUp paints it
    /// here; it is recreated on each size change, which drops any earlier strokes.
    /// </summary>
    private Bitmap           bitmap;
    private Canvas           canvas;
    private float            mX;
    private float            mY;
    private SignatureData    signatureData;

    public CaptureSignatureView(Context c, SignatureData signatureData) : base(c)
    {
      this.signatureData = signatureData;

      path = new Path();
      bitmapPaint = new Paint(PaintFlags.Dither);
      paint = new Paint
      {
        AntiAlias = true,
        Dither = true,
        Color = Color.Argb(255, 0, 0, 0)
      };
      paint.SetStyle(Paint.Style.Stroke);
      paint.StrokeJoin = Paint.Join.Round;
      paint.StrokeCap = Paint.Cap.Round;
      paint.StrokeWidth = 5;
    }

    /// <summary>
    /// Returning true for every action keeps the later Move and Up events coming to this view; any
    /// other action is ignored.
    /// </summary>
    public override bool OnTouchEvent(MotionEvent e)
    {
      var x = e.GetX();
      var y = e.GetY();

      switch (e.Action)
      {
        case MotionEventActions.Down:
          TouchStart(x, y);
          Invalidate();
          break;

        case MotionEventActions.Move:
          TouchMove(x, y);
          Invalidate();
          break;

        case MotionEventActions.Up:
          TouchUp();
          Invalidate();
          break;
      }
      return true;
    }

    public void ClearCanvas()
    {
      canvas.DrawColor(Color.White);
      Invalidate();
    }

    public Bitmap CanvasBitmap()
    {
      return bitmap;
    }

    public string BitmapAsBase64String(Bitmap.CompressFormat format)
    {
      MemoryStream myMemStream = new MemoryStream();

      bitmap.Compress(format, 0, myMemStream);

      return Convert.ToBase64String(myMemStream.ToArray());
    }

    public void Clear()
    {
      ClearCanvas();
      // Unlike ClearCanvas, this also drops the recorded points, from the caller's own object.
      signatureData.Clear();
    }

    protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
    {
      base.OnSizeChanged(w, h, oldw, oldh);
      // A zero height falls back to the parent's height.
      bitmap = Bitmap.CreateBitmap(w, h > 0 ? h : ((View)Parent).Height, Bitmap.Config.Argb8888);
      canvas = new Canvas(bitmap);
    }

    protected override void OnDraw(Canvas canvas)
    {
      canvas.DrawColor(Color.White);
      canvas.DrawBitmap(bitmap, 0, 0, bitmapPaint);
      canvas.DrawPath(path, paint);
    }

    private void TouchStart(float x, float y)
    {
      path.Reset();
      path.MoveTo(x, y);
      mX = x;
      mY = y;

      signatureData.AddPoint(SignatureState.Start, (int)x, (int)y);
    }

    private void TouchMove(float x, float y)
    {
      var dx = Math.Abs(x - mX);
      var dy = Math.Abs(y - mY);
      if (dx >= TouchTolerance || dy >= TouchTolerance)
      {
        // Curves from the last kept point toward the midpoint between it and the new touch: with
        // the last point at (10,10) and a touch at (20,14), the control point is (10,10) and the
        // curve ends at (15,12).
        path.QuadTo(mX, mY, (x + mX) / 2, (y + mY) / 2);
        signatureData.AddPoint(SignatureState.Dragging, (int)x, (int)y);
        mX = x;
        mY = y;
      }
    }

    private void TouchUp()
    {
      // A tap with no kept moves leaves only a MoveTo in the path, so a single dot is drawn
      // instead of a line.
      if (path.IsEmpty)
      {
        canvas.DrawPoint(mX, mY, paint);
      }
      else
      {
        path.LineTo(mX, mY);
        canvas.DrawPath(path, paint);
      }
        
      signatureData.AddPoint(SignatureState.End, (int)mX, (int)mY);
      path.Reset();
    }
  }
}
