/*
 * Extends a spline-based terrain one edge at a time. GenerateTerrainEdge shifts the spline's last
 * two points right by EdgeWidth, then inserts new points before them across the gap that opens
 * past the old second-to-last point. A random variation type, weighted by distance travelled,
 * picks the shape. The static difficultyFactor, set from distance just before generation, scales
 * the heights. If generation throws, the inserted points are removed and a single flat point is
 * used instead.
 */
using UnityEngine;

public static class phTerrainGenerator {
    /// <summary>
    /// Incremented once per generated edge and cleared only by ResetGenerator.
    /// </summary>
    private static int segmentsGenerated = 0;
    /// <summary>
    /// Shared by all generators; recomputed from distance on every GenerateTerrainEdge call, so it
    /// ranges from 1 to 2.
    /// </summary>
    private static float difficultyFactor = 1f; 
    private static readonly float MIN_POINT_DISTANCE = 1.5f;
    private static readonly int MAX_POINTS_PER_SEGMENT = 4;
    private static readonly float MOBILE_HEIGHT_MULTIPLIER = 1.2f;
    
    /// <summary>
    /// Returns the position at index count-3 after generation, which is the last inserted point, or
    /// startPos if any step fails. Returns Vector3.zero when there is no terrain or fewer than
    /// three spline points.
    /// </summary>
    public static Vector3 GenerateTerrainEdge(phTerrainEdgeInfo edgeInfo) {
        if (edgeInfo?.Terrain == null)
            return Vector3.zero;

        int currentPointCount = edgeInfo.Terrain.spline.GetPointCount();
        if (currentPointCount < 3) {
            return Vector3.zero;
        }

        Vector3 startPos;
        try {
            // The second-to-last point becomes the left edge of the new segment; its old position
            // is kept because MakeTerrainLonger moves that point.
            startPos = edgeInfo.Terrain.spline.GetPosition(currentPointCount - 2);
        }
        catch (System.Exception) {
            return Vector3.zero;
        }

        segmentsGenerated++;
        // Distance is advanced before UpdateDifficulty and SelectTerrainVariationType, so both see
        // the distance including this edge.
        edgeInfo.CurrentDistanceTraveled += edgeInfo.EdgeWidth;
        
        UpdateDifficulty(edgeInfo);
        SelectTerrainVariationType(edgeInfo);
        
        try {
            MakeTerrainLonger(edgeInfo);
        }
        catch (System.Exception) {
            return startPos;
        }
        
        try {
            GenerateTerrainByType(edgeInfo, startPos);
        }
        catch (System.Exception) {
            try {
                // Removes whatever the failed generator already inserted before adding the
                // fallback point, so a partial shape is not left behind.
                ClearCreatedPoints(edgeInfo, startPos);
                GenerateFlatTerrainSimple(edgeInfo, startPos);
            }
            catch {
                return startPos;
            }
        }
        
        try {
            int finalPointCount = edgeInfo.Terrain.spline.GetPointCount();
            if (finalPointCount >= 3) {
                // With three or more points, count-3 is the point just before the shifted last
                // pair. If nothing was inserted, that is the point preceding startPos.
                return edgeInfo.Terrain.spline.GetPosition(finalPointCount - 3);
            }
            return startPos;
        }
        catch (System.Exception) {
            return startPos;
        }
    }
    
    private static void ClearCreatedPoints(phTerrainEdgeInfo edgeInfo, Vector3 startPos) {
        try {
            int pointCount = edgeInfo.Terrain.spline.GetPointCount();
            
            // Walks left from the point just before the shifted last pair and removes points while
            // they lie right of startPos.x, so only points inserted this call are removed. Index 0
            // is never removed.
            for (int i = pointCount - 3; i > 0 && edgeInfo.Terrain.spline.GetPosition(i).x > startPos.x; i--) {
                edgeInfo.Terrain.spline.RemovePointAt(i);
            }
        }
        catch (System.Exception) {
        }
    }
    
    private static void UpdateDifficulty(phTerrainEdgeInfo edgeInfo) {
        // Grows linearly with distance and caps at 2: distance 400 gives 1.4, and 1000 or more
        // gives 2.
        difficultyFactor = Mathf.Min(1f + edgeInfo.CurrentDistanceTraveled / 1000f, 2f);
    }

    private static void MakeTerrainLonger(phTerrainEdgeInfo edgeInfo) {
        // The last two points (second-to-last and last) are both moved right by EdgeWidth, which
        // keeps their spacing and opens the gap the generators fill.
        int lastPointIndex = edgeInfo.Terrain.spline.GetPointCount() - 2;
        
        Vector3 lastPoint = edgeInfo.Terrain.spline.GetPosition(lastPointIndex);
        lastPoint.x += edgeInfo.EdgeWidth;
        edgeInfo.Terrain.spline.SetPosition(lastPointIndex, lastPoint);
        
        Vector3 lastHandle = edgeInfo.Terrain.spline.GetPosition(lastPointIndex + 1);
        lastHandle.x += edgeInfo.EdgeWidth;
        edgeInfo.Terrain.spline.SetPosition(lastPointIndex + 1, lastHandle);
    }
    
    /// <summary>
    /// Probabilities by distance: under 500 it is 70% Normal and 30% Flat. Under 1000 it is 60%
    /// Normal, 20% Flat and 20% Hill. Beyond that it is 50% Normal, 20% Flat, 20% Hill and 10%
    /// Jump.
    /// </summary>
    private static void SelectTerrainVariationType(phTerrainEdgeInfo edgeInfo) {
        float randValue = Random.value;
        
        if (edgeInfo.CurrentDistanceTraveled < 500f) {
            if (randValue < 0.7f)
                edgeInfo.TerrainVariation = TerrainVariationType.Normal;
            else
                edgeInfo.TerrainVariation = TerrainVariationType.Flat;
        }
        else if (edgeInfo.CurrentDistanceTraveled < 1000f) {
            if (randValue < 0.6f)
                edgeInfo.TerrainVariation = TerrainVariationType.Normal;
            else if (randValue < 0.8f)
                edgeInfo.TerrainVariation = TerrainVariationType.Flat;
            else
                edgeInfo.TerrainVariation = TerrainVariationType.Hill;
        }
        else {
            if (randValue < 0.5f)
                edgeInfo.TerrainVariation = TerrainVariationType.Normal;
            else if (randValue < 0.7f)
                edgeInfo.TerrainVariation = TerrainVariationType.Flat;
            else if (randValue < 0.9f)
                edgeInfo.TerrainVariation = TerrainVariationType.Hill;
            else
                edgeInfo.TerrainVariation = TerrainVariationType.Jump;
        }
    }

    private static void GenerateTerrainByType(phTerrainEdgeInfo edgeInfo, Vector3 startPos) {
        switch (edgeInfo.TerrainVariation) {
            case TerrainVariationType.Normal:
                GenerateNormalTerrain(edgeInfo, startPos);
                break;
            case TerrainVariationType.Hill:
                GenerateSimpleHillTerrain(edgeInfo, startPos);
                break;
            case TerrainVariationType.Flat:
                GenerateFlatTerrain(edgeInfo, startPos);
                break;
            case TerrainVariationType.Jump:
                GenerateSimpleJumpTerrain(edgeInfo, startPos);
                break;
            default:
                GenerateNormalTerrain(edgeInfo, startPos);
                break;
        }
    }
    
    private static void GenerateNormalTerrain(phTerrainEdgeInfo edgeInfo, Vector3 startPos) {
        // Inserting at count-2 places points before the shifted last pair; insertIndex is advanced
        // so points stay in left-to-right order.
        int insertIndex = edgeInfo.Terrain.spline.GetPointCount() - 2;
        float xPos = startPos.x;
        
        // MAX_POINTS_PER_SEGMENT is 4, so this is 3.
        int pointsToCreate = Mathf.Min(MAX_POINTS_PER_SEGMENT, 3);
        // One point per 3 units of width, capped at 3: width 10 gives floor(3.33) = 3 points
        // spaced 10/4 = 2.5 apart. Width under 3 gives none and the gap is left empty.
        int numPoints = Mathf.FloorToInt(edgeInfo.EdgeWidth / (MIN_POINT_DISTANCE * 2f));
        numPoints = Mathf.Min(numPoints, pointsToCreate);
        
        if (numPoints <= 0) {
            return;
        }
        
        float segmentWidth = edgeInfo.EdgeWidth / (numPoints + 1);
        segmentWidth = Mathf.Max(segmentWidth, MIN_POINT_DISTANCE);
        
        for (int i = 0; i < numPoints; i++) {
            xPos += segmentWidth;
            if (xPos >= startPos.x + edgeInfo.EdgeWidth)
                break;
                
            // Works out to 0.96 × MaxShapeHeight × difficultyFactor. With MaxShapeHeight 5 and
            // difficulty 1 this is 4.8, giving offsets from -0.96 to 5.76.
            float maxHeight = edgeInfo.MaxShapeHeight * difficultyFactor * 0.8f * MOBILE_HEIGHT_MULTIPLIER;
            
            float minHeightOffset = maxHeight * 0.2f;
            float maxHeightOffset = maxHeight * 1.2f;
            
            float yOffset = Random.Range(-minHeightOffset, maxHeightOffset);
            
            // Each offset is relative to startPos.y, not to the previous point, so points vary
            // independently around the starting height.
            Vector3 newPoint = new Vector3(xPos, startPos.y + yOffset);
            edgeInfo.Terrain.spline.InsertPointAt(insertIndex, newPoint);
            insertIndex++;
        }
    }
    
    private static void GenerateSimpleHillTerrain(phTerrainEdgeInfo edgeInfo, Vector3 startPos) {
        int insertIndex = edgeInfo.Terrain.spline.GetPointCount() - 2;
        
        // Peak height is 1.2 × MaxShapeHeight × difficultyFactor; the three points rise to half of
        // it at 25% width, reach the peak at 50%, and drop to 30% of it at 75%.
        float height = edgeInfo.MaxShapeHeight * 1.0f * difficultyFactor * MOBILE_HEIGHT_MULTIPLIER;
        
        float x1 = startPos.x + edgeInfo.EdgeWidth * 0.25f;
        Vector3 point1 = new Vector3(x1, startPos.y + height * 0.5f);
        edgeInfo.Terrain.spline.InsertPointAt(insertIndex, point1);
        insertIndex++;
        
        float x2 = startPos.x + edgeInfo.EdgeWidth * 0.5f;
        Vector3 point2 = new Vector3(x2, startPos.y + height);
        edgeInfo.Terrain.spline.InsertPointAt(insertIndex, point2);
        insertIndex++;
        
        float x3 = startPos.x + edgeInfo.EdgeWidth * 0.75f;
        Vector3 point3 = new Vector3(x3, startPos.y + height * 0.3f);
        edgeInfo.Terrain.spline.InsertPointAt(insertIndex, point3);
    }
    
    private static void GenerateFlatTerrain(phTerrainEdgeInfo edgeInfo, Vector3 startPos) {
        int insertIndex = edgeInfo.Terrain.spline.GetPointCount() - 2;
        
        float x1 = startPos.x + edgeInfo.EdgeWidth * 0.5f;
        // A single midpoint raised by 5% of MaxShapeHeight, not scaled by difficulty.
        float height1 = startPos.y + edgeInfo.MaxShapeHeight * 0.05f;
        Vector3 point1 = new Vector3(x1, height1);
        edgeInfo.Terrain.spline.InsertPointAt(insertIndex, point1);
    }
    
    /// <summary>
    /// Same shape as GenerateFlatTerrain; used as the fallback after a failed generation.
    /// </summary>
    private static void GenerateFlatTerrainSimple(phTerrainEdgeInfo edgeInfo, Vector3 startPos) {
        int insertIndex = edgeInfo.Terrain.spline.GetPointCount() - 2;
        
        float x1 = startPos.x + edgeInfo.EdgeWidth * 0.5f;
        float height1 = startPos.y + (edgeInfo.MaxShapeHeight * 0.05f);
        Vector3 point1 = new Vector3(x1, height1);
        edgeInfo.Terrain.spline.InsertPointAt(insertIndex, point1);
    }

    private static void GenerateSimpleJumpTerrain(phTerrainEdgeInfo edgeInfo, Vector3 startPos) {
        int insertIndex = edgeInfo.Terrain.spline.GetPointCount() - 2;
        
        // A flat run to 25% width, then a top at 40% width at 0.6 × MaxShapeHeight ×
        // difficultyFactor. The spline then runs from that top to the shifted end point.
        float jumpHeight = edgeInfo.MaxShapeHeight * 0.5f * difficultyFactor * MOBILE_HEIGHT_MULTIPLIER;
        
        float rampX = startPos.x + edgeInfo.EdgeWidth * 0.25f;
        Vector3 rampPoint = new Vector3(rampX, startPos.y);
        edgeInfo.Terrain.spline.InsertPointAt(insertIndex, rampPoint);
        insertIndex++;
        
        float jumpTopX = startPos.x + edgeInfo.EdgeWidth * 0.4f;
        Vector3 jumpTop = new Vector3(jumpTopX, startPos.y + jumpHeight);
        edgeInfo.Terrain.spline.InsertPointAt(insertIndex, jumpTop);
    }
    
    /// <summary>
    /// Clears the static state; difficultyFactor is recomputed from the edge's distance on the next
    /// GenerateTerrainEdge call.
    /// </summary>
    public static void ResetGenerator() {
        segmentsGenerated = 0;
        difficultyFactor = 1f;
    }
}
