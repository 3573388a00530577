/*
 * Gizmo helpers that set Gizmos.color and draw either a circle in the XY plane around a center or
 * a straight line, each solid or dashed.
 */
using UnityEngine;

public static class GizmosExtensions
{
    public static void DrawCircle(Vector3 _center, float _radius, Color _color, float _theta = 0.1f, bool _isDotted = false)
    {
        // Steps below 0.0001 radians are raised to that value to keep the point count bounded.
        if (_theta < 0.0001f)
        {
            _theta = 0.0001f;
        }
        
        Gizmos.color = _color;

        Vector3 beginLineCache = Vector3.zero;
        Vector3 beginPoint = Vector3.zero;
        var _index = 0;
        // Points are taken every _theta radians from 0 up to 2π, and each is joined to the one
        // before. A step of 0.1 gives about 63 points.
        for (float _t = 0; _t < 2 * Mathf.PI; _t += _theta)
        {
            _index++;
            float _x = _radius * Mathf.Cos(_t);
            float _y = _radius * Mathf.Sin(_t);
            Vector3 _vec = new Vector3(_x, _y, 0);
            
            if (_t == 0)
            {
                beginPoint = _vec;
            }
            else
            {
                // Dotted circles draw only the segments ending at an even index, so every other
                // chord is skipped.
                if (_isDotted && (_index % 2 == 0) || !_isDotted)
                {
                    Gizmos.DrawLine(_center + beginLineCache,_center + _vec);
                }
            }
            
            beginLineCache = _vec;
        }
        // The closing chord from the last point back to the first is drawn in both modes.
        Gizmos.DrawLine(_center + beginPoint,_center + beginLineCache);
    }

    public static void DrawLine(Vector3 _start, Vector3 _end, Color _color, bool _isDotted = false)
    {
        Gizmos.color = _color;
        if (_isDotted)
        {
            float dashLength = 0.25f;
            Vector3 direction = _end - _start;
            float totalLength = direction.magnitude;
            // This value is the number of 0.25-long steps, so dashDirection is 0.25 long. Example:
            // a length of 1.1 gives 4.4, so i runs 0 to 4 and dashes 0, 2 and 4 are drawn, with
            // dash 4 cut at _end. A zero-length line draws nothing.
            float segmentLength = totalLength / dashLength;
            
            Vector3 dashDirection = direction / segmentLength;

            for (int i = 0; i < segmentLength; i++)
            {
                if (i % 2 == 0) // 仅绘制偶数索引段
                {
                    Vector3 segmentStart = _start + dashDirection * i;
                    Vector3 segmentEnd = _start + dashDirection * (i + 1); // 计算结束点
                    
                    if ((segmentEnd - _start).magnitude <= direction.magnitude) // 避免绘制超出结束点
                    {
                        Gizmos.DrawLine(segmentStart, segmentEnd);
                    }
                    else
                    {
                        Gizmos.DrawLine(segmentStart, _end);
                    }
                }
            }
        }
        else
        {
            Gizmos.DrawLine(_start, _end);
        }
    }
}
