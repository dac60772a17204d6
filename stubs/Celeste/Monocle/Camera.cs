// Stand-in for the engine's Camera: a 320x180 view with a position, zoom and angle.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
    public class Camera
    {
        public Vector2 Position;
        public Vector2 Origin;
        public float Zoom = 1f;
        public float Angle;
        public Viewport Viewport;

        public Camera() : this(320, 180) { }
        public Camera(int width, int height) { Viewport = new Viewport { Width = width, Height = height }; }

        public float X { get => Position.X; set => Position.X = value; }
        public float Y { get => Position.Y; set => Position.Y = value; }
        public float Left { get => Position.X; set => Position.X = value; }
        public float Top { get => Position.Y; set => Position.Y = value; }
        public float Right { get => Position.X + Viewport.Width / Zoom; set => Position.X = value - Viewport.Width / Zoom; }
        public float Bottom { get => Position.Y + Viewport.Height / Zoom; set => Position.Y = value - Viewport.Height / Zoom; }
        /// <summary>
        /// Monocle's camera matrix also floors the position, rotates by Angle and offsets by
        /// Origin, and UpdateMatrices rebuilds it; this stub only translates and scales, and its
        /// UpdateMatrices does nothing.
        /// </summary>
        public Matrix Matrix => Matrix.CreateTranslation(-Position.X, -Position.Y, 0) * Matrix.CreateScale(Zoom);
        public Matrix Inverse => Matrix.Invert(Matrix);

        public Vector2 ScreenToCamera(Vector2 position) => Position + position / Zoom;
        public Vector2 CameraToScreen(Vector2 position) => (position - Position) * Zoom;
        public void Approach(Vector2 position, float ease) => Position += (position - Position) * ease;
        public void Approach(Vector2 position, float ease, float maxDistance)
        {
            Vector2 move = (position - Position) * ease;
            if (move.Length() > maxDistance) move = Vector2.Normalize(move) * maxDistance;
            Position += move;
        }
        public void UpdateMatrices() { }
    }

}
