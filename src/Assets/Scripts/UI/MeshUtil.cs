/*
 * Builds Unity meshes for 2D strips and batched quads. Circular arcs are sampled into points and
 * handed to CreateMeshAlongPath, which extrudes a world-space polyline into a strip in the
 * object's local space, taking UV bounds from a tk2d sprite when one is present.
 * CreateMeshFromPath extrudes a range of a path, asking FindCorners (which uses GetAngle) where to
 * add triangle fans at bends and CalculateVerts for each segment's edges. CreateMeshFromPath and
 * CreateMeshFromRectangles reuse the caller's mesh arrays when the sizes already match, and
 * ReplaceMesh swaps a finished mesh onto an object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MeshUtil : MonoBehaviour
{
  /// <summary>
  /// Input to FindCorners and CreateMeshFromPath. width is the full strip thickness, and height is
  /// the path length that spans one unit of the V texture coordinate.
  /// </summary>
  public struct PathMeshCreationParams
  {
    /// <summary>
    /// Points to treat as corners, matched against path in the order they occur along it.
    /// </summary>
    public List<SexyVector2> collisionPoints;
    public List<SexyVector2> path;
    /// <summary>
    /// startIndex and stopIndex are inclusive path indices, so stopIndex - startIndex segments are
    /// built.
    /// </summary>
    public int startIndex;
    public int stopIndex;
    public float width;
    public float height;
    /// <summary>
    /// V coordinate given to the end edge of the first segment. Its start edge gets this value
    /// minus that segment's length over height.
    /// </summary>
    public float initialYTextureOffset;
  }

  /// <summary>
  /// One bend found by FindCorners: the path index of the bend point, an extra vertex half a width
  /// out along the bisector on the outer side, and which strip edge (the U = 1 edge when true) the
  /// fan fills.
  /// </summary>
  public struct CornerParams
  {
    public int pathIndex;
    public Vector2 cornerVert;
    public bool isOnRightSide;
  }

  /// <summary>
  /// One quad for CreateMeshFromRectangles: matrix places the template mesh's vertices, and color
  /// tints all of them.
  /// </summary>
  public struct RectangleParams
  {
    public Color color;
    public Matrix4x4 matrix;
  }

  // The default number of quads to split the curve into, if you don't specify a number of quads to use. This value can significantly effect performance.
  private const int DefaultNumQuads = 6;

  /// <summary>
  /// Destroys the mesh currently on the object's MeshFilter before assigning the new one, so the
  /// replaced mesh is not left allocated. obj must have a MeshFilter.
  /// </summary>
  public static void ReplaceMesh(GameObject obj, Mesh mesh)
  {
    MeshFilter meshFilter = obj.GetComponent< MeshFilter >();
    Mesh oldMesh = meshFilter.mesh;
    if (oldMesh)
      DestroyObject(oldMesh);
    mesh.Optimize();
    meshFilter.mesh= mesh;
  }

  public static void SetMeshColor(Mesh mesh, Color32 color)
  {
    // colors32 returns a copy, so it is edited and assigned back. A mesh with no colors yields an
    // empty array and stays unchanged.
    Color32[] colors = mesh.colors32;
    int numVertices = colors.Length;
    for (int i = 0; i < numVertices; ++i)
    {
      colors[i] = color;
    }
    mesh.colors32 = colors;
  }

  /// <summary>
  /// Overload that maps UVs over the full 0..1 range.
  /// </summary>
  public static Mesh CreateCircularCurveMesh(float radianExtent, float radianStart, Vector2 circleCenter, float radius, float thickness, GameObject obj, int numQuads = DefaultNumQuads)
  {
    return CreateCircularCurveMesh(radianExtent, radianStart, circleCenter, radius, thickness, obj, numQuads, Vector2.zero, Vector2.one);
  }

  /// <summary>
  /// Example: numQuads 6 and radianExtent PI give an increment of PI/6, so seven points run from
  /// radianStart to radianStart + PI.
  /// </summary>
  public static Mesh CreateCircularCurveMesh(float radianExtent, float radianStart, Vector2 circleCenter, float radius, float thickness, GameObject obj, int numQuads, Vector2 minUV, Vector2 maxUV)
  {
    Vector3 center = circleCenter;
    float extent = radianExtent;
    float increment = extent / numQuads;
    float start = radianStart;

    Vector3[] path = new Vector3[numQuads + 1];
    for (int n = 0; n < numQuads + 1; n++)
    {
      float angle = start + (increment * n);

      // Points lie on the circle in the z = 0 plane. CreateMeshAlongPath later replaces z with the
      // object's own z.
      Vector3 v = new Vector3((float) (center.x + System.Math.Cos(angle) * radius), (float) (center.y + System.Math.Sin(angle) * radius), 0.0f);
      path[n] = v;
    }

    return CreateMeshAlongPath(path, thickness, obj, minUV, maxUV );
  }

  /// <summary>
  /// Extrudes a world-space path into a strip thickness wide, with one quad per pair of
  /// neighbouring points and two vertices per point. A path with fewer than two points gives an
  /// empty mesh.
  /// </summary>
  public static Mesh CreateMeshAlongPath( Vector3[] path, float thickness, GameObject obj, Vector2 minUV, Vector2 maxUV)
  {
    Mesh mesh = new Mesh();

    if (path.Length <= 1)
    {
      // nothing to do here, need 2 or more points to create a track
      return mesh;
    }

    // check for a sprite component on our game object
    tk2dSprite sprite = obj.GetComponent<tk2dSprite>();
    // When a sprite definition is present, the bounding box of its UVs replaces minUV and maxUV.
    tk2dSpriteDefinition def = sprite ? sprite.GetCurrentSpriteDef() : null;
    bool flipTextures = false;

    // if we have a sprite to take our UV info from, override the passed in values
    if (def != null)
    {
      minUV = new Vector2(1.0f, 1.0f);
      maxUV = new Vector2(0.0f, 0.0f);
      foreach (Vector2 vec in def.uvs)
      {
        minUV.x = System.Math.Min(minUV.x, vec.x);
        minUV.y = System.Math.Min(minUV.y, vec.y);
        maxUV.x = System.Math.Max(maxUV.x, vec.x);
        maxUV.y = System.Math.Max(maxUV.y, vec.y);
      }
      // flip the UV's if we are using tk2d
      flipTextures = def.flipped == tk2dSpriteDefinition.FlipMode.Tk2d;
    }

    // The vertex count is 2 + 2 * pathSpaces: one start pair plus an end pair per quad. For
    // example, a 7-point arc gives 6 quads, 14 vertices and 36 triangle indices.
    int pathSpaces = path.Length - 1;

    float h = thickness;
    float hh = h / 2;

    // calculate increment we should step
    float increment = 1.0f / pathSpaces;

    Vector3[] corners = new Vector3[2 + 2 * pathSpaces];
    Color32[] colors = new Color32[2 + 2 * pathSpaces];
    Vector2[] uvs = new Vector2[2 + 2 * pathSpaces];

    // 3 verts per triangle * 2 triangles per quad
    int[] triangles = new int[3 * 2 * pathSpaces];

    // keep track of where we are as we create and fill out the geometry.
    int vertIndex = 0;
    int triIndex = 0;

    for (int i = 0; i < pathSpaces; i++)
    {
      Vector3 A = path[i];
      Vector3 B = path[i + 1];

      // if we have another index beyond this one, assign it's value to our endpoint value
      Vector3 C = i < pathSpaces - 1 ? path[i + 2] : B + (B - A);

      // The edge direction at B uses the chord from A to the following point C, which averages the
      // two segments meeting at B. Past the end, C is extrapolated, so the last edge is square to
      // the final segment.
      Vector3 ab = (C - A).normalized;
      // Crossing with Vector3.back turns the direction 90 degrees counterclockwise in the xy
      // plane; for example, (1,0,0) becomes (0,1,0).
      Vector3 perpendicular = Vector3.Cross(ab, Vector3.back);
      // U advances evenly by point index, not by distance: point i gets i / pathSpaces.
      float xPosition = i * increment;

      // start vert + texture info
      if (i == 0)
      {
        // For the first point this resolves to A - (B - A), so the start edge is square to the
        // first segment.
        Vector3 prev = i > 1 ? path[i - 1] : A - (B - A);
        Vector3 prevPath = (B - prev).normalized;
        Vector3 prevPerp = Vector3.Cross(prevPath, Vector3.back);

        // The start pair is ordered +perpendicular (V 1) then -perpendicular (V 0), while each end
        // pair is ordered -perpendicular then +perpendicular. The triangle indices below rely on
        // both orders.
        corners[vertIndex] =  A + prevPerp * hh;
        colors[vertIndex] = Color.white;
        uvs[vertIndex] = new Vector2(xPosition, 1);
        vertIndex++;

        corners[vertIndex] = A - prevPerp * hh;
        colors[vertIndex] = Color.white;
        uvs[vertIndex] = new Vector2(xPosition, 0);
        vertIndex++;
      }

      // end vert + texture info
      xPosition += increment;
      corners[vertIndex] = B - perpendicular * hh;
      colors[vertIndex] = Color.white;
      uvs[vertIndex] = new Vector2(xPosition, 0);
      vertIndex++;

      corners[vertIndex] = B + perpendicular * hh;
      colors[vertIndex] = Color.white;
      uvs[vertIndex] = new Vector2(xPosition, 1);
      vertIndex++;

      // create new triangles
      if (i == 0)
      {
        // First quad: vertices 0 and 1 sit at A, and vertices 2 and 3 sit at B.
        triangles[triIndex++] = 0;
        triangles[triIndex++] = 1;
        triangles[triIndex++] = 2;

        triangles[triIndex++] = 0;
        triangles[triIndex++] = 2;
        triangles[triIndex++] = 3;
      }
      else 
      {
        // currIndex is the + side vertex of the previous end pair. For example, at i = 1 vertIndex
        // is 6, giving triangles (3,2,4) and (3,4,5), which join vertices 2-3 at the previous
        // point to 4-5 at the new one.
        int currIndex = vertIndex - 3;
        triangles[triIndex++] = currIndex;
        triangles[triIndex++] = currIndex - 1;
        triangles[triIndex++] = currIndex + 1;

        triangles[triIndex++] = currIndex;
        triangles[triIndex++] = currIndex + 1;
        triangles[triIndex++] = currIndex + 2;
      }
    }

    for (int i = 0; i < corners.Length; ++i)
    {
      // use the object's z for every corner
      corners[i].z = obj.transform.position.z;
      // transform the corners to the local space of the object
      corners[i] = obj.transform.InverseTransformPoint(corners[i]);

      // flipped textures don't transform well, so we do this fix-up
      if (flipTextures)
      {
        float tempUV = uvs[i].x;
        uvs[i].x = uvs[i].y;
        uvs[i].y = tempUV;
      }

      // overwrite the texture offsets to grab the versions from the sprite in the inspector
      uvs[i].x = minUV.x + (maxUV.x - minUV.x) * uvs[i].x;
      // Remaps 0..1 into the bounds after any swap. For example, minUV (0.25,0) and maxUV (0.5,1)
      // send U 0.5 to 0.375.
      uvs[i].y = minUV.y + (maxUV.y - minUV.y) * uvs[i].y;
    }

    mesh.vertices = corners;
    mesh.colors32 = colors;
    mesh.uv = uvs;
    mesh.normals = new Vector3[0];
    mesh.tangents = new Vector4[0];
    // Triangles are assigned after the vertices because Unity checks the indices against the
    // current vertex count.
    mesh.triangles = triangles;

    return mesh;
  }

  /// <summary>
  /// Fills mesh with a strip over path[startIndex..stopIndex]. At each corner from FindCorners it
  /// adds a four-vertex fan that fills the wedge at the bend, plus a fresh quad for the segment
  /// leaving it.
  /// </summary>
  public static Mesh CreateMeshFromPath(PathMeshCreationParams createParams, ref Mesh mesh)
  {
    List<CornerParams> corners = FindCorners( createParams );

    int numCorners = corners.Count;
    // These are the extra vertices for corners: a corner segment writes eight vertices instead of
    // the usual two, so six more each. cornerNumvertices counts the two extra triangles per
    // corner.
    int cornerNumQuads = numCorners * 3 * 2;
    int cornerNumvertices = numCorners * 2;

    float halfSegmentThickness = createParams.width * 0.5f;
    int currVert = 0;
    int currIndex = 0;

    List<SexyVector2> path = createParams.path;
    int startIndex = createParams.startIndex;
    int stopIndex = createParams.stopIndex;

    int pathSize = (stopIndex - startIndex) + 1;

    // Example: 5 path points and one corner give 5*2 + 6 = 16 vertices and 3*(4*2 + 2) = 30
    // indices. These counts hold only if the loop consumes each found corner exactly once.
    int numVerts = pathSize * 2 + cornerNumQuads;
    int numTris = 3 * ((pathSize - 1) * 2 + cornerNumvertices);

    Vector3[] verts;
    Color32[] colors;
    Vector2[] uvs;
    int[] triangles;
    Vector3[] normals;
    Vector4[] tangents;

    // Clear drops the old triangles before arrays of a new size are assigned. Otherwise the
    // existing arrays are copied out and overwritten in place.
    if (mesh.vertices.Length != numVerts || mesh.triangles.Length != numTris)
    {
      mesh.Clear();
      verts = new Vector3[numVerts];
      colors = new Color32[numVerts];
      uvs = new Vector2[numVerts];
      triangles = new int[numTris];
      normals = new Vector3[] {};
      tangents = new Vector4[] {};
    }
    else
    {
      verts = mesh.vertices;
      colors = mesh.colors32;
      uvs = mesh.uv;
      triangles = mesh.triangles;
      normals = mesh.normals;
      tangents = mesh.tangents;
    }

    float yTexOffset = createParams.initialYTextureOffset;

    int cornerIndex = 0;
    for (int i = startIndex; i < stopIndex; i++)
    {
      SexyVector2 pointA = path[i];
      SexyVector2 pointB = path[i + 1];
      float magnitude;
      SexyVector2 diff;
      
      // A corner on the first segment is skipped, because there is no previous edge pair to fan
      // from.
      if (currVert == 0 && cornerIndex < numCorners && i == corners[cornerIndex].pathIndex)
        ++cornerIndex;

      if (cornerIndex < numCorners && i == corners[cornerIndex].pathIndex)
      {
        // leftStart and rightStart are the end pair of the previous segment, located at pointA.
        int leftStart = currVert - 2;
        int rightStart = currVert - 1;
        float lastRight = uvs[rightStart].y;

        int offset = currVert;

        // CalculateVerts writes this segment's end pair at currVert and currVert + 1. The pair is
        // read back here and then overwritten by the fan.
        CalculateVerts(verts, colors, uvs, currVert, pointA, pointB, yTexOffset, createParams.height, halfSegmentThickness, out magnitude, out diff);

        Vector3 vert1 = verts[offset];
        Vector3 vert2 = verts[offset + 1];
        Vector3 vert3 = diff.ToUnityVec();
        // vert4 and vert5 shift the end pair back by diff, giving this segment's start edge at
        // pointA, square to the new direction.
        Vector3 vert4 = vert1 - vert3;
        Vector3 vert5 = vert2 - vert3;

        CornerParams corner = corners[cornerIndex];
        offset = currVert;

        // Value are arranged for clockwise mesh
        Vector3 slantedBack = corner.isOnRightSide ? verts[rightStart] : verts[leftStart];
        Vector3 slanted = corner.isOnRightSide ? vert5 : vert4;
        float rightX = corner.isOnRightSide ? 1 : 0;
        // This is the gap between the previous edge and the new one on the corner side, in V
        // units. For example, a gap of 1 with height 2 gives 0.5, so with lastRight 3 the fan's
        // middle gets V 3.25 and the new quad starts at 3.5.
        float slantedOffset = (slanted - slantedBack).magnitude / createParams.height;
        float slantedBottom = lastRight + slantedOffset;
        float slantedMiddle = lastRight + slantedOffset * 0.5f;

        // Two triangles around pointA, (pointA, old edge vertex, corner vertex) and (pointA,
        // corner vertex, new edge vertex), fill the wedge opened by the bend.
        verts[offset] = pointA.ToUnityVec();
        colors[offset] = Color.white;
        uvs[offset].x = 0.5f;
        uvs[offset].y = slantedMiddle;

        ++offset;
        verts[offset] = slantedBack;
        colors[offset] = Color.white;
        uvs[offset].x = rightX;
        uvs[offset].y = lastRight;

        ++offset;
        verts[offset] = corners[cornerIndex].cornerVert;
        colors[offset] = Color.white;
        uvs[offset].x = rightX;
        uvs[offset].y = slantedMiddle;

        ++offset;
        verts[offset] = slanted;
        colors[offset] = Color.white;
        uvs[offset].x = rightX;
        uvs[offset].y = slantedMiddle;

        triangles[currIndex++] = currVert;
        triangles[currIndex++] = currVert + 1;
        triangles[currIndex++] = currVert + 2;

        triangles[currIndex++] = currVert;
        triangles[currIndex++] = currVert + 2;
        triangles[currIndex++] = currVert + 3;

        ++cornerIndex;
        currVert += 4;
        // The gap's V span is added so that later segments continue past it.
        yTexOffset += slantedOffset;

        offset = currVert;
        // The new quad shares no vertices with the fan: its start edge vert4/vert5 and end edge
        // vert1/vert2 are written as four fresh vertices.
        verts[currVert] = vert4;
        colors[currVert] = Color.white;
        uvs[currVert].x = 0;
        uvs[currVert].y = slantedBottom;
        currVert++;

        verts[currVert] = vert5;
        colors[currVert] = Color.white;
        uvs[currVert].x = 1;
        uvs[currVert].y = slantedBottom;
        currVert++;

        verts[currVert] = vert1;
        colors[currVert] = Color.white;
        uvs[currVert].x = 0;
        uvs[currVert].y = yTexOffset;
        currVert++;

        verts[currVert] = vert2;
        colors[currVert] = Color.white;
        uvs[currVert].x = 1;
        uvs[currVert].y = yTexOffset;
        currVert++;

        // Triangles (start+, end+, start-) and (start-, end+, end-) keep the same winding as the
        // plain segments' triangles.
        triangles[currIndex++] = offset;
        triangles[currIndex++] = offset + 2;
        triangles[currIndex++] = offset + 1;

        triangles[currIndex++] = offset + 1;
        triangles[currIndex++] = offset + 2;
        triangles[currIndex++] = offset + 3;
      }
      else
      {
        // Plain segment: adds the end pair (both pairs on the first call) and two triangles
        // joining it to the previous pair. currVert is at least 4 after this call.
        currVert = CalculateVerts( verts, colors, uvs, currVert, pointA, pointB, yTexOffset, createParams.height, halfSegmentThickness, out magnitude, out diff);

        if (currVert >= 3)
        {
          int currTri = currVert - 3;

          triangles[currIndex++] = currTri;
          triangles[currIndex++] = currTri - 1;
          triangles[currIndex++] = currTri + 1;

          triangles[currIndex++] = currTri;
          triangles[currIndex++] = currTri + 1;
          triangles[currIndex++] = currTri + 2;
        }
      }

      // V grows by segment length over height; for example, a 4-unit segment with height 2 adds 2.
      float texOffset = magnitude / createParams.height;
      yTexOffset += texOffset;
    }

    mesh.vertices = verts;
    mesh.colors32 = colors;
    mesh.uv = uvs;
    mesh.normals = normals;
    mesh.tangents = tangents;
    mesh.triangles = triangles;

    return mesh;
  }

  /// <summary>
  /// Writes the edge across point2, square to point1→point2, reaching fSegmentThickness to each
  /// side, and returns the next free vertex index. When startIndex is 0 it first writes the
  /// matching edge at point1. Only x and y are set on each vertex, and the + side gets U 0 while
  /// the - side gets U 1.
  /// </summary>
  private static int CalculateVerts( Vector3[] verts, Color32[] colors, Vector2[] uvs, int startIndex, SexyVector2 point1, SexyVector2 point2, float textureYOffset, float textureHeight, float fSegmentThickness, out float magnitude, out SexyVector2 diff )
  {
    int currVert = startIndex;

    diff = point2 - point1;
    magnitude = diff.Magnitude();
    SexyVector2 normalized = diff / magnitude;
    SexyVector2 temp = new SexyVector2(-normalized.y, normalized.x);

    if (currVert == 0)
    {
      SexyVector2 temp1 = point1 + temp * fSegmentThickness;
      SexyVector2 temp2 = point1 - temp * fSegmentThickness;

      // The start edge sits one segment length of V below textureYOffset, so the first segment
      // spans exactly its own length.
      float ty = textureYOffset - magnitude / textureHeight;

      verts[currVert].x = temp1.x;
      verts[currVert].y = temp1.y;
      colors[currVert] = Color.white;
      uvs[currVert].x = 0;
      uvs[currVert].y = ty;
      ++currVert;

      verts[currVert].x = temp2.x;
      verts[currVert].y = temp2.y;
      colors[currVert] = Color.white;
      uvs[currVert].x = 1;
      uvs[currVert].y = ty;
      ++currVert;
    }

    SexyVector2 temp3 = point2 + temp * fSegmentThickness;
    SexyVector2 temp4 = point2 - temp * fSegmentThickness;

    verts[currVert].x = temp3.x;
    verts[currVert].y = temp3.y;
    colors[currVert] = Color.white;
    uvs[currVert].x = 0;
    // The end edge gets textureYOffset itself. The caller adds this segment's length afterwards.
    uvs[currVert].y = textureYOffset;
    ++currVert;

    verts[currVert].x = temp4.x;
    verts[currVert].y = temp4.y;
    colors[currVert] = Color.white;
    uvs[currVert].x = 1;
    uvs[currVert].y = textureYOffset;
    ++currVert;

    return currVert;
  }

  /// <summary>
  /// Scans the interior path points for the collision points in order, leaving out the first and
  /// last points and ignoring the start/stop range. The search moves to the next collision point
  /// only after a match, so a collision point that never appears blocks all later ones. Points
  /// where the path runs straight on are dropped.
  /// </summary>
  public static List<CornerParams> FindCorners (PathMeshCreationParams createParams)
  {
    List<CornerParams> list = new List<CornerParams>();

    List<SexyVector2> cornerPoints = createParams.collisionPoints;
    List<SexyVector2> path = createParams.path;

    if (cornerPoints == null || cornerPoints.Count == 0) return list;

    int cornerIterator = 0;
    int pathSize = path.Count;

    SexyVector2 cornerPoint = cornerPoints[cornerIterator];

    for (int i = 1, last = pathSize - 1; i < last; i++)
    {
      SexyVector2 point = path[i];
      if (point == cornerPoint)
      {
        Vector2 v0 = (Vector2)path[i - 1].ToUnityVec();
        Vector2 v1 = (Vector2)point.ToUnityVec();
        Vector2 v2= (Vector2)path[i + 1].ToUnityVec();

        Vector2 d0 = (v0 - v1).normalized;
        Vector2 d1 = (v2 - v1).normalized;

        // Signed angle from the backward direction d0 to the forward direction d1.
        float angle = GetAngle(d0, d1);

        // An angle of ±PI means d0 and d1 are opposite, a straight run. There d0 + d1 is zero, so
        // no bisector exists.
        if (Mathf.Abs(angle) == Mathf.PI)
        {
          ++cornerIterator;
          if (cornerIterator >= cornerPoints.Count)
            break;
          cornerPoint = cornerPoints[cornerIterator];
          continue;
        }

        float halfSegmentThickness = createParams.width * 0.5f;

        float perpDir = angle < 0 ? -1 : 1;
        // The bisector of the two arms points into the bend, so the corner vertex goes half a
        // width the opposite way, onto the outer side.
        Vector2 perpVec = (d0 + d1).normalized;

        CornerParams corner;
        corner.pathIndex = i;
        Vector2 cornerVert = v1 + (perpVec * -halfSegmentThickness);
        corner.cornerVert = cornerVert;

        // A negative angle (d1 clockwise from d0) puts the corner on the U = 1 edge in
        // CreateMeshFromPath.
        corner.isOnRightSide = ( perpDir < 0);

        list.Add(corner);

        ++cornerIterator;
        if (cornerIterator >= cornerPoints.Count)
          break;

        cornerPoint = cornerPoints[cornerIterator];
      }
    }

    return list;
  }

  /// <summary>
  /// Signed angle from A to B in (-PI, PI], computed as atan2 of the 2D cross product over the dot
  /// product. For example, A (1,0) and B (0,1) give PI/2, and B (0,-1) gives -PI/2.
  /// </summary>
  public static float GetAngle(Vector2 A, Vector2 B)
  {
    float Atan2 = A.x * B.y - A.y * B.x;
    float Cos = Vector2.Dot(A, B);
    return Mathf.Atan2(Atan2, Cos);
  }

  /// <summary>
  /// Builds one quad per rectangle by passing refMesh's vertices through the rectangle's matrix,
  /// with refMesh's UVs and the rectangle's color. refMesh is assumed to hold exactly four vertices
  /// laid out to fit the fixed triangles (0,1,3) and (0,2,1).
  /// </summary>
  public static Mesh CreateMeshFromRectangles(ref Mesh refMesh, ref List<RectangleParams> rectangles, ref Mesh mesh)
  {
    int count = rectangles.Count;
    int numVert = 4 * count;
    int numTri = 6 * count;

    Vector3[] verts;
    Color32[] colors;
    Vector2[] uvs;
    int[] triangles;
    Vector3[] normals;
    Vector4[] tangents;

    if (mesh.vertices.Length != numVert || mesh.triangles.Length != numTri)
    {
      mesh.Clear();
      verts = new Vector3[numVert];
      colors = new Color32[numVert];
      uvs = new Vector2[numVert];
      triangles = new int[numTri];
      normals = new Vector3[] {};
      tangents = new Vector4[] {};
    }
    else
    {
      verts = mesh.vertices;
      colors = mesh.colors32;
      uvs = mesh.uv;
      triangles = mesh.triangles;
      normals = mesh.normals;
      tangents = mesh.tangents;
    }

    int vertOffset = 0;
    int triOffset = 0;

    // Fetched once outside the loop, because each vertices or uv access returns a new copy.
    Vector3[] refVerts = refMesh.vertices;
    Vector2[] refUVs = refMesh.uv;
    int refVertLen = refVerts.Length;

    for (int r = 0; r < count; ++r)
    {
      RectangleParams rect = rectangles[r];

      Color color = rect.color;
      Matrix4x4 mat = rect.matrix;

      // Set the verts
      for (int vert = 0; vert < refVertLen; ++vert)
      {
        int vertIndex = vertOffset + vert;
        // MultiplyPoint3x4 applies the matrix as an affine transform, without the projective
        // divide.
        verts[vertIndex] = mat.MultiplyPoint3x4(refVerts[vert]);
        colors[vertIndex] = color;
        uvs[vertIndex] = refUVs[vert];
      }

      // Set the tris
      triangles[triOffset] = vertOffset;
      // triOffset is pre-incremented, so after these six writes it sits on the last one, and the
      // ++ below moves it to the next rectangle's slot.
      triangles[++triOffset] = vertOffset + 1;
      triangles[++triOffset] = vertOffset + 3;

      triangles[++triOffset] = vertOffset;
      triangles[++triOffset] = vertOffset + 2;
      triangles[++triOffset] = vertOffset + 1;

      vertOffset += 4;
      ++triOffset;
    }

    mesh.vertices = verts;
    mesh.colors32 = colors;
    mesh.uv = uvs;
    mesh.normals = normals;
    mesh.tangents = tangents;
    mesh.triangles = triangles;

    return mesh;
  }
}
