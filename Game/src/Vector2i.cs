/*
 * Integer 2D grid vector with arithmetic, quarter-turn rotation, indexing and the four axis
 * directions in Directions.
 */
using UnityEngine;

public struct Vector2i
{
    public int x, y;

    public Vector2i(int X, int Y) {
        x = X;
        y = Y;
    }

    public void Set(int X, int Y) {
        x = X;
        y = Y;
    }

    /// <summary>
    /// Quarter turn counter-clockwise: (1,0) becomes (0,1); GetRightTurn goes the other way, (1,0)
    /// to (0,-1).
    /// </summary>
    public Vector2i GetLeftTurn() {
        return new Vector2i(-y, x);
    }

    public Vector2i GetRightTurn() {
        return new Vector2i(y, -x);
    }

    public override string ToString() {
        return string.Empty + x + "," + y;
    }

    public static Vector2i operator +(Vector2i c1, Vector2i c2) {
        return new Vector2i(c1.x + c2.x, c1.y + c2.y);
    }

    /// <summary>
    /// Reading index 0 gives x and any other index gives y; writing changes only indices 0 and 1.
    /// </summary>
    public int this[int idx] {
        get { return idx == 0 ? x : y; }
        set {
            if (idx == 0) x = value;
            else if (idx == 1) y = value;
        }
    }

    public static Vector2i operator -(Vector2i c) {
        return new Vector2i(-c.x, -c.y);
    }
    public static Vector2i operator -(Vector2i c1, Vector2i c2) {
        return new Vector2i(c1.x - c2.x, c1.y - c2.y);
    }
    /// <summary>
    /// obj is cast directly, so it must be a boxed Vector2i.
    /// </summary>
    public override bool Equals(object obj) {
        Vector2i c2 = (Vector2i)obj;
        return (c2.x == x && c2.y == y);
    }
    /// <summary>
    /// x is shifted up 8 bits and y ORed in; e.g. (1,2) gives 258.
    /// </summary>
    public override int GetHashCode() {
        return (x << 8) | y;
    }

    /// <summary>
    /// Up, right, down, left, so each next entry is a right turn of the one before.
    /// </summary>
    public static Vector2i[] Directions = new Vector2i[] {
    new Vector2i( 0, 1),
    new Vector2i( 1, 0),
    new Vector2i( 0,-1),
    new Vector2i(-1, 0)
  };


}
