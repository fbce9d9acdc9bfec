/*
 * Value type for one touch: its id plus its start and current positions in inches. The pixel-unit
 * versions are computed by multiplying by TouchPanel.DPI.
 */
using UnityEngine;

public struct TouchInfo
{
    public int ID;

    public Vector2 InitialPositionInches;
    public Vector2 PositionInches;
    
    public Vector2 InitialPositionUnits
    {
        get
        {
            return this.InitialPositionInches * TouchPanel.DPI;
        }
    }

    public Vector2 PositionUnits
    {
        get
        {
            return this.PositionInches * TouchPanel.DPI;
        }
    }

    public TouchInfo(int id, Vector2 positionInches)
    {
        this.ID = id;
        // Both positions start equal, so a new touch has zero displacement.
        this.InitialPositionInches = this.PositionInches = positionInches;
    }
}
