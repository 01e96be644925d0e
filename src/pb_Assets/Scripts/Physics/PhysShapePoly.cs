using System.Collections.Generic;

using UnityEngine;


public class PhysShapePoly : PhysShape {

  // The constructor sets the type to poly, initializes mObjType
  //  to ePhysShapeType_Poly, and calls InitDefaults to set default values.
  public PhysShapePoly( PhysShapeContainer in_container, bool in_resolvable ) : base( in_container, in_resolvable ) {
    InitDefaults();
    mObjType = PhysCommon.PhysShapeType.ePhysShapeType_Poly;
    mx = my = 0.0f;
    mIsRect = false;
    mConvex = true;
    mEnclosed = true;
  }

  protected static bool sAllowDim = true;

  // InitDefaults sets mNormalDir to 1, mRad to 0, mRadVel to 0,
  //  mImageRad to 0, mImageTile to false, mImageMirror to false,
  //  mNeedInitRotatedFromPoints to false, mNeedSetPos to false,
  //  and mScale to 1.0f.
  public void InitDefaults() {
    mNormalDir = 1;
    mRad = 0.0f;
    mRadVel = 0.0f;
    mImageRad = 0.0f;
    mImageTile = false;
    mImageMirror = false;
    mNeedInitRotatedFromPoints = false;
    mNeedSetPos = false;
    mScale = 1.0f;
  }

  // Reset clears the points list and sets the position to (0,0).
  public void Reset() {
    ClearPoints();
    SetPos( 0.0f, 0.0f );
  }

  // AddPoint adds a 2D point with x value in_x and y value in_y to
  //  the end of the list mPoints of points.
  public void AddPoint( float in_x, float in_y ) {
    mPoints.Add( new SexyVector2( in_x, in_y ) );
  }

  // AddPoints is a method which adds an entire array "points"
  // of Vector3 values.
  public void AddPoints( Vector3[] points ) {
    for ( int i = 0, c = points.Length; i < c; ++i ) mPoints.Add( new SexyVector2( points[i].x, points[i].y ) );
  }

  // ClearPoints clears the points list mPoints.
  public void ClearPoints() {
    mPoints.Clear();
  }

  // ClearLines clears the mLines and mLineDeltas lists of information.
  public void ClearLines() {
    mLines.Clear();
    mLineDeltas.Clear();
  }

  /// <summary>
  /// Ought to be faster than constantly clearing and adding new lines
  /// </summary>
  private void ResizeLinesArray( List<PhysShapeLine> list, int newSize ) {
    var oldSize = list.Count;
    if ( newSize < oldSize ) {
      list.RemoveRange( newSize, oldSize - newSize );
    } else if ( newSize > oldSize ) {
      // Capacity is raised once so the adds that follow don't keep reallocating. Lines already
      // present are kept.
      if ( newSize > list.Capacity ) list.Capacity = newSize;
      for ( var i = 0; i < newSize - oldSize; i++ )
        list.Add( new PhysShapeLine() );
    }
  }

  /// <summary>
  /// Called at the end of level gen if this physshape's lines haven't been initialized yet
  /// </summary>
  public void InitFromPoints( bool initializeLines = true ) {
    // add fixed number of lines without having to initialize them

    int pointCount = mPoints.Count;

    // N points make N-1 edges because the closing point is repeated. Existing lines are reused
    // when the count already matches. ClearLines empties mLineDeltas too, and the loop refills it,
    // so both lists stay the same length.
    if ( mLines.Count != pointCount - 1 ) {
      ClearLines();
      ResizeLinesArray( mLines, pointCount - 1 );

      for ( int i = 0; i < pointCount - 1; i++ ) {
        mLines[i].SetUserData( mUserdata );
        mLines[i].SetIsDestructible( mIsDestructible );
        mLines[i].Init( 0, 0, 0, 0 );
        mLines[i].SetOneWayNormal( mNormalDir != 0 ? true : false );
        mLines[i].SetShapeContainer( mShapeContainer );
        // This is a placeholder; the line init fills it.
        mLineDeltas.Add( new SexyVector2( 0f, 0f ) );
      }
    }

    // if not rotated we can just run a static init on the lines
    if ( mRad == 0.0f ) {
      if ( initializeLines )
        InitializeLinesFromPoints();
      else
        _lineInitsDeferred = true; // defer initialization until later

      CalcBoundingBox();
    } else
      InitRotatedFromPoints( mRad );

    CheckConvex();
  }

  // InitializeLinesFromPoints iterates over all points alone, initializing
  //  their line references within mLines.
  private void InitializeLinesFromPoints() {
    int count = mPoints.Count;

    for (int a = 0; a < count - 1; a++) {
      SexyVector2 p0 = mPoints[a];
      SexyVector2 p1 = mPoints[a + 1];

      PhysShapeLine line = mLines[a];
      line.Init( p0.x + mx, p0.y + my, p1.x + mx, p1.y + my );
      mLineDeltas[a] = new SexyVector2( line.mx1 - mx, line.my1 - my );
    }
  }

  // CheckConvex verifies that the shape is enclosed, then iterates over all the
  //  sides of the points, verifying that the shape is convex.
  public void CheckConvex() {
    // With two or fewer points, mEnclosed and mConvex keep whatever values they had before.
    if (mPoints.Count > 2) {
      // Closed means the last point exactly equals the first. Every routine here that treats the
      // shape as a polygon depends on this repeated closing point.
      mEnclosed = ( mPoints[mPoints.Count - 1] == mPoints[0] );

      if (mEnclosed) {
        mConvex = true;
        float z = 0.0f;

        SexyVector2 p0 = mPoints[0];
        // Because the last point repeats the first, the edge arriving at point 0 starts at
        // Count-2. Each step takes the cross product of consecutive edges. The first nonzero sign
        // becomes the reference, collinear edges (cz == 0) are ignored, and any opposite sign
        // means concave. Example: square (0,0),(1,0),(1,1),(0,1),(0,0) gives r=(0,-1), q=(1,0),
        // cz=1, and every later turn is also positive, so it is convex.
        SexyVector2 r = p0 - mPoints[mPoints.Count - 2];

        for (int a = 1; a < mPoints.Count; a++) {
          SexyVector2 curr = mPoints[a];
          SexyVector2 q = curr - p0;
          float cz = (r.x * q.y) - (r.y * q.x);

          if ((z < 0.0f && cz > 0.0f) || (z > 0.0f && cz < 0.0f)) {
            mConvex = false;
            break;
          }

          if (z == 0.0f && cz != 0.0f)
            z = cz;

          p0 = curr;
          r = q;
        }
      } else {
        mConvex = false;
      }
    }
  }

  // InitRotatedFromPoints rotates the points and their lines by iRad radians.
  // Note: Only works on closed polygons! If this doesn't hold, just don't use
  //  the function.
  public void InitRotatedFromPoints(float iRad) {
    if (mPoints.Count < 2) return;

    mNeedInitRotatedFromPoints = false;
    mNeedSetPos = false;

    float cosRad = Mathf.Cos(iRad);
    float sinRad = Mathf.Sin(iRad);

    float lx = mPoints[0].x;
    float ly = mPoints[0].y;

    // The x' = x·cos + y·sin, y' = y·cos − x·sin formula is shared with
    // DelayedInitRotatedFromPoints, and the two must stay identical. Example: iRad = π/2 maps
    // (1,0) to (0,-1).
    float x0 = (lx * cosRad + ly * sinRad);
    float y0 = (ly * cosRad - lx * sinRad);

    for (int a = 0; a < mPoints.Count - 1; a++) {
      lx = mPoints[a + 1].x;
      ly = mPoints[a + 1].y;
      float x1 = (lx * cosRad + ly * sinRad);
      float y1 = (ly * cosRad - lx * sinRad);

      // mLines must already hold Count-1 entries; InitFromPoints creates them.
      PhysShapeLine line = mLines[a];
      line.Init( x0 + mx, y0 + my, x1 + mx, y1 + my );
      Debug.DrawLine( new Vector3( x0 + mx, y0 + my, 0 ), new Vector3( x1 + mx, y1 + my, 0 ), UnityEngine.Color.white, 1.0f );

      // Each delta is the offset of the line's first endpoint from (mx, my). ActualSetPos uses it
      // to move a line without rotating again.
      mLineDeltas[a] = new SexyVector2( line.GetX1() - mx, line.GetY1() - my );

      x0 = x1;
      y0 = y1;
    }

    CalcBoundingBox();
  }

  // calcuates an approximate bounding box for the polygon even when rotated
  // uses a cheap bounding box approximation
  public void DelayedInitRotatedFromPoints( float iRad ) {
    // In this function we only estimate left/right/top/bottom,
    // because iterating through all the lines could be too expensive
    // for real-time calculations

    // init defaults, ultra large values
    mLeft = mTop = 1e+12f;
    // Empty bounds are inverted (left > right). A shape with no points therefore fails the overlap
    // test in CheckCollision and never collides.
    mRight = mBottom = -mLeft;

    float cosRad = Mathf.Cos( iRad );
    float sinRad = Mathf.Sin( iRad );

    for ( var i = 0; i < mPoints.Count; i++ ) {
      float x = mPoints[i].x;
      float y = mPoints[i].y;

      float x0 = x * cosRad + y * sinRad + mx;
      float y0 = y * cosRad - x * sinRad + my;

      if ( x0 < mLeft ) mLeft = x0;
      if ( x0 > mRight ) mRight = x0;
      if ( y0 < mTop ) mTop = y0;
      if ( y0 > mBottom ) mBottom = y0;
    }
    // Only the bounds are computed here. EnsureLines later rebuilds the lines with mRad, not iRad,
    // so mRad must already equal iRad.
    mNeedInitRotatedFromPoints = true;
  }

  /// <summary>
  /// This method calculates a closed fitting bounding box.
  /// </summary>
  public void CalcBoundingBox() {
    mLeft = mTop = 1e+12f;
    mRight = mBottom = -mLeft;

    for ( var i = 0; i < mPoints.Count; i++ ) {
      SexyVector2 v = mPoints[i] + new SexyVector2( mx, my );

      if ( v.x < mLeft ) mLeft = v.x;
      if ( v.x > mRight ) mRight = v.x;
      if ( v.y < mTop ) mTop = v.y;
      if ( v.y > mBottom ) mBottom = v.y;
    }
  }

  // SetNormalDir sets the orientation of the poly.
  public void SetNormalDir (int iDir) {
    // Switching between 1 and -1 reverses point order so the normals flip. A value of 0 makes the
    // existing lines two-sided.
    if (iDir == mNormalDir * -1) ReverseLines();
    else {
      if (iDir == 0) {
        foreach (PhysShapeLine line in mLines) {
          line.SetOneWayNormal( false );
        }
      }
    }

    mNormalDir = iDir;
  }

  // Generate initializes the polygon with a given number of sides
  //  in a radial pattern around in_x, in_y with radius in_r.
  public void Generate(float in_x, float in_y, float in_r, int in_NumSides) {
    for (int a = 0; a < in_NumSides; a++) {
      // The points go around (in_x, in_y). Example: 4 sides, r 10 at (0,0) gives about
      // (10,0),(0,-10),(-10,0),(0,10). At least one point must exist before mPoints[0] is read.
      float rad = a * 2 * (Mathf.PI) / in_NumSides;
      AddPoint( in_x + (in_r * Mathf.Cos(rad)), in_y - (in_r * Mathf.Sin(rad)) );
    }

    mPoints.Add( mPoints[0] );
    InitFromPoints();
  }

  // CheckCollision will check the volume ( sphere of radius in_r ) at iOrig
  //  with velocity ioDir and dir (ioT) against all the lines within the pol.
  // If it collides with a line, it outputs the data created internally.
  // If there was no collision, it returns false.
  public bool CheckCollision(SexyVector2 iOrig, SexyVector2 ioDir, float in_r, ref float ioT, out SexyVector2 oIntersectPos, out SexyVector2 ioNormal, out SexyVector2 ioVelocity, ref SexyVector2 ioAngularVel) {
    oIntersectPos = new SexyVector2();
    ioNormal = new SexyVector2();
    ioVelocity = new SexyVector2();
    // ioAngularVel is zeroed here even though it is passed by ref, so the += below starts from
    // zero.
    ioAngularVel = new SexyVector2();

    // The bounds use mTop as the minimum y and mBottom as the maximum. The margin matches the one
    // in PhysWorld.BeginUpdateOneBall.
    if ((iOrig.x + in_r < mLeft - 3.5714285f) ||
        (iOrig.x - in_r > mRight + 3.5714285f) ||
        (iOrig.y + in_r < mTop - 3.5714285f) ||
        (iOrig.y - in_r > mBottom + 3.5714285f))
    {
      // It's obvious we haven't collided because the bounding boxes are not even close.
      return false;
    }

    EnsureLines();

    bool wasConvex = mConvex;

    // Containment is only tested for closed shapes whose normals face outward.
    bool needInside = (mNormalDir == 1 && mEnclosed);

    bool hasCollision = false;
    float smallestDepth = float.MaxValue;
    PhysShapeLine toUse = null;
    PhysShapeLine colliderLine = null;

    SexyVector2 cIntersectPos;
    SexyVector2 hitNormal;
    SexyVector2 ipVelocity;

    int numInside = 0;

    int numLines = mLines.Count;
    for (int a = 0; a < numLines; a++) {
      PhysShapeLine line = mLines[a];
      // ioT is passed through every line in turn. When several lines hit, the output holds the
      // data of the last one that reported a hit.
      hasCollision = line.CheckCollision(iOrig, ioDir, in_r, ref ioT, out cIntersectPos, out hitNormal, out ipVelocity, false);

      if (hasCollision) {
        colliderLine = line;
        oIntersectPos = cIntersectPos;
        ioNormal = hitNormal;
        ioVelocity = ipVelocity;
      }
      if (needInside) {
        // dot product of ball->line with the line's normal
        float signedDep = -line.GetNormal().Dot( iOrig - new SexyVector2( line.mx1, line.my1 ) );

        if (!wasConvex) {
          // We should check to see if we're inside the polygon too.
          if ((line.my2 != line.my1) && ((iOrig.y >= line.my1 && iOrig.y < line.my2) || (iOrig.y >= line.my2 && iOrig.y < line.my1))) { //If the y value is within the min and max y values of this slope...
            float intersectY = ((iOrig.y - line.my1) * (line.mx2 - line.mx1) / (line.my2 - line.my1) + line.mx1);
            if (iOrig.x < intersectY) numInside++;
          }

          if (signedDep > 0 && signedDep < smallestDepth) {
            smallestDepth = signedDep;
            toUse = line;
          }
        } else {
          // this is insufficient for concave geometry!
          if (signedDep < smallestDepth) {
            smallestDepth = signedDep;
            toUse = line;
          }
        }
      }
    }

    // For a convex shape, a positive smallest depth means the origin is behind every edge, so it
    // is inside. With no lines, smallestDepth stays at MaxValue but toUse stays null, so nothing
    // is pushed.
    if (wasConvex && smallestDepth > 0)
      numInside = 1;

    // We mean business here, so set the T value accordingly to 0 so this collision is likely to be taken.
    if ((numInside & 1) == 1 && toUse != null) {
      // If ioT is already 0, the hit found above is kept. Otherwise the contact is placed depth +
      // radius along the nearest edge's normal. Example: depth 2, radius 5 puts it 7 units out.
      if (ioT != 0.0f) {
        ioT = 0.0f;
        oIntersectPos = iOrig + (toUse.GetNormal() * (smallestDepth + in_r));
        toUse.CalcEdgeHitVelocity(toUse.GetNormal(), out ioVelocity);
        colliderLine = toUse;
        ioNormal = toUse.GetNormal();
      }
    }

    if (colliderLine != null) {
      if (mRadVel != 0.0f) {
        // radial velocity

        // Because the orientation has to be tracking linear velocity
        float dx = oIntersectPos.x - mx;
        float dy = oIntersectPos.y - my;

        // This adds a velocity perpendicular to the lever arm. Example: contact 10 units right of
        // center (dx=10, dy=0) with mRadVel 0.5 adds (0,-5).
        ioAngularVel.x += dy * mRadVel;
        ioAngularVel.y += -dx * mRadVel;
      }
      return true;
    }

    // No collision; You get nothing, good day sir.
    return false;
  }

  // Translate shifts the polyogn position by in_dx, in_dy.
  public override void Translate(float in_dx, float in_dy) {
    SetPos(mx + in_dx, my + in_dy);
  }

  // ActualSetPos actually moves the object to in_x, in_y
  public void ActualSetPos(float in_x, float in_y) {
    mNeedSetPos = false;

    float deltax = in_x - mx;
    float deltay = in_y - my;

    mx = in_x;
    my = in_y;

    mLeft += deltax;
    mRight += deltax;
    mTop += deltay;
    mBottom += deltay;

    int i = 0;
    foreach (PhysShapeLine line in mLines) {
      SexyVector2 delta = mLineDeltas[i];
      line.SetPos( mx + delta.x, my + delta.y );
      ++i;
    }
  }

  // SetPos sets the polyon position to (in_x, in_y)
  public override void SetPos(float in_x, float in_y) {
    float deltax = in_x - mx;
    float deltay = in_y - my;

    mx = in_x;
    my = in_y;

    mLeft += deltax;
    mRight += deltax;
    mTop += deltay;
    mBottom += deltay;

    mNeedSetPos = true;
  }

  // SetVelocity sets the velocity of every line in the poly to (in_vx, in_vy).
  public override void SetVelocity (float in_vx, float in_vy) {
    foreach (PhysShapeLine line in mLines)
      line.SetVelocity(in_vx, in_vy);
  }

  // SetRotation sets the rotation of the polygon to in_Rad and recalculates
  //  the rotated geometry.
  public override void SetRotation(float in_Rad) {
    // The comparison uses the raw argument, while the stored value is canonical. Lines are rebuilt
    // now rather than deferred.
    if (mRad == in_Rad) return;

    mRad = PhysCommon.GetCanonicalAngleRad(in_Rad);
    InitRotatedFromPoints(mRad);
  }

  // SetScale sets the scale of the polygon to in_Scale ( if positive )
  public void SetScale(float in_Scale) {
    if (in_Scale <= 0.0f)
      return;

    // The ratio is taken relative to the current scale so calls don't compound: 1→2 multiplies by
    // 2, then 2→3 multiplies by 1.5. Points are scaled about (mx, my) because they are stored
    // relative to it.
    float ratio = in_Scale / mScale;

    for (int a = 0; a < mPoints.Count; a++) mPoints[a] *= ratio;

    mScale = in_Scale;
    InitFromPoints();
  }

  // MoveCenterTo moves the position of all the lines to in_x, in_y,
  //  then sets the center point of the rotation of the polygon to i_x, i_y,
  //  then asks the poly to reinit.
  public void MoveCenterTo(float in_x, float in_y) {
    float dx = in_x - mx;
    float dy = in_y - my;
    // Points shift opposite to the center's move, so world positions stay unchanged. Example:
    // moving the center by (+5,0) turns a point at (5,0) into (0,0).
    for (int a = 0; a < mPoints.Count; a++)
      mPoints[a] = new SexyVector2(mPoints[a].x - dx, mPoints[a].y - dy);

    mx += dx;
    my += dy;

    InitFromPoints();
  }

  // Centers the object around the average point, in world scale.
  public void CalcCenter() {
    if (mPoints.Count == 0)
      return;

    SexyVector2 average = new SexyVector2();
    // The repeated closing point is left out of the average. Example: a closed square of 5 points
    // averages 4 of them.
    int numForAvg = mPoints.Count - 1;

    for (int a = 0; a < numForAvg; a++)
      average += mPoints[a];

    if (mPoints[0] != mPoints[mPoints.Count - 1]) {
      numForAvg++;
      average += mPoints[mPoints.Count - 1];
    }

    average /= numForAvg;

    MoveCenterTo(mx + average.x, my + average.y);
  }

  // Close closes the open shape by either moving the last point to the first,
  //  or adding the first point to the end of the point list.
  public void Close() {
    if (mPoints.Count < 2)
      return;

    SexyVector2 frontP = mPoints[0];
    SexyVector2 backP = mPoints[mPoints.Count - 1];

    // If the endpoints are within 10 units (squared distance under 100), they are merged by moving
    // the first point onto the last. Otherwise the first point is appended.
    if (PhysCommon.distsqr(frontP.x, frontP.y, backP.x, backP.y) < 100.0f)
      mPoints[0] = backP;
    else
      mPoints.Add( frontP );

    InitFromPoints();
  }

  // EnsureOutward ensures that lines are oriented outward by iterating over all
  // points, calculating the area of the would-be polygon, and then flipping it if
  // that area is positive.
  // Returns whether or not the poly points needed to be reversed for the orientation to be correct.
  public bool EnsureOutward(bool initializeLines = true) {
    var pointCount = mPoints.Count;
    if ( pointCount < 2 ) return false;
    if ( mPoints[0] != mPoints[pointCount - 1] ) return false;
    // SetNormalDir(1) may itself reverse the points before the area is measured.
    SetNormalDir( 1 );

    float area = 0.0f;
    // This is the shoelace sum. Example: (0,0),(1,0),(1,1),(0,1),(0,0) gives 0+1+1+0 = 2, which is
    // positive, so the points are reversed. Shapes that are open or have fewer than two points
    // return false untouched.
    for ( int a = 0; a < pointCount - 1; a++ ) {
      SexyVector2 prev = mPoints[a];
      SexyVector2 pt = mPoints[a + 1];
      area += prev.x * pt.y - pt.x * prev.y;
    }

    if ( area > 0.0f ) {
      ReverseLines( initializeLines );
      return true;
    }
    return false;
  }

  // ReverseLines reverses the list of points, then calls InitFromPoints().
  public void ReverseLines( bool initializeLines = true ) {
    mPoints.Reverse();
    InitFromPoints( initializeLines );
  }

  // EnsureLines calls whichever line initialization is appropriate.
  // If mNeedInitRotatedFromPoints is set, it calls InitRotatedFromPoints();
  // Otherwise, if mNeedSetPos is set, it calls ActualSetPos();
  // Otherwise, if _lineInitsDeferred is set, recalculate the lines.
  public void EnsureLines() {
    // The rotated rebuild comes first because it rebuilds every line from the current mx, my and
    // clears mNeedSetPos, which makes a separate move unnecessary.
    if ( mNeedInitRotatedFromPoints ) {
      InitRotatedFromPoints( mRad );
    } else
    if ( mNeedSetPos  ) {
      ActualSetPos( mx, my );
    } else {
      if ( _lineInitsDeferred ) {
        InitializeLinesFromPoints();
        _lineInitsDeferred = false;
      }
    }
  }

  // Update runs the base shape update.
  public override void Update(float in_dt) {
    base.Update(in_dt);
  }

  // PointInside checks if point is inside using raycast intersection test,
  // ie. it casts a horizontal ray and calculates line intersections.
  // If the ray intersects an even number of lines, it is not inside the polygon.
  // If the ray intersects an odd number of lines, it is inside the polygon.
  public bool PointInside(float in_x, float in_y) {

    EnsureLines();

    int intersections = 0;

    for (int a = 0; a < mLines.Count; a++) {
      PhysShapeLine line = mLines[a];

      float mx1 = line.GetX1();
      float my1 = line.GetY1();
      float mx2 = line.GetX2();
      float my2 = line.GetY2();

      //If the y value is within the min and max y values of this slope...
      if ((my2 != my1) && ((in_y >= my1 && in_y < my2) || (in_y >= my2 && in_y < my1))) {
        float intersectY = ((in_y - my1) * (mx2 - mx1) / (my2 - my1) + mx1);
        if (in_x < intersectY)
          intersections++;
      }
    }

    if ((intersections & 1) != 0)
      return true;

    return false;
  }

  public override void ModVelocity(float in_dt, float in_vx, float in_vy) {
    foreach (PhysShapeLine line in mLines)
      line.ModVelocity(in_dt, in_vx, in_vy);
  }

  /// <summary>
  /// Init from shape points.
  ///
  /// The points should be specified in terms of position 0,0, and this method
  /// will move the polgyon to its final resting position.  Copies the points.
  /// </summary>
  public void InitFromPoints( List<SexyVector2> points ) {
    foreach ( SexyVector2 p in points )
      AddPoint( p.x, p.y );

    // The points are appended to any already present, then closed with a copy of the first point.
    // The list must not be empty.
    AddPoint( points[0].x, points[0].y );
    InitFromPoints();
  }

  /// <summary>
  /// Get the multiplier of orientation for the polygon, should be (-1, 1, 2).
  /// </summary>
  /// <returns>The normal dir.</returns>
  public int GetNormalDir() {
    return mNormalDir;
  }

/// <summary>
/// Does the collision update, assuming we aren't generating a collision
/// </summary>
  public override void DoNonCollideUpdate(float inDt)
  {
    foreach (PhysShapeLine line in mLines)
        line.Update(inDt);
  }

  public override float GetRotation() {
    return mRad;
  }

  public override float GetXPos() {
    return mx;
  }

  public override float GetYPos() {
    return my;
  }

  public override SexyVector2 GetCenter() {
    return new SexyVector2(mx, my);
  }

  public float GetRadVel() {
    return mRadVel;
  }

  public int GetLineCount() {
    return mLines.Count;
  }

  public PhysShapeLine GetLine(int in_index) {
    return mLines[in_index];
  }

  public void DebugDraw() {
    for (int a = 0; a < mPoints.Count - 1; a++) {
      SexyVector2 p0 = mPoints[a];
      SexyVector2 p1 = mPoints[a + 1];

      PDebug.DrawLine( new Vector3( p0.x + mx, p0.y + my, 0 ), new Vector3( p1.x + mx, p1.y + my, 0 ), Color.white );
    }
    for ( var i = 0; i < mLines.Count; i++ ) {
      PhysShapeLine line = mLines[i];
      line.DebugDraw();
    }
  }

  //******************
  // Member Variables
  //******************

  protected float mx;
  protected float my;
  protected float mRad;
  protected float mRadVel;
  protected float mScale;
  protected float mImageRad;

  protected bool mIsRect;
  protected bool mConvex;
  protected bool mEnclosed;
  protected bool mImageTile;
  protected bool mImageMirror;
  protected int mNormalDir;

  protected bool mNeedInitRotatedFromPoints;
  protected bool mNeedSetPos;
  // If points were initialized, we need to calc the lines.
  // We defer this because it's expensive!  If a level isn't being rotated, we
  // don't want to haul in extra lines just for bounding purposes.
  private bool _lineInitsDeferred;

  protected List<SexyVector2> mPoints = new List<SexyVector2>();
  // we take leap of faith that mLines don't need to be initialized, their points
  // are deterministically derived from mPoints
  protected List<SexyVector2> mLineDeltas = new List<SexyVector2>();
  protected List<PhysShapeLine> mLines = new List<PhysShapeLine>();
}

// PhysWorld simulates a 2D physics world consisting of balls and
//  various types of polygons.
public class PhysWorld : PhysShapeContainer {

  // The constructor currently does nothing
  public PhysWorld() {
  }

  public bool mInOneBallUpdate;
  protected float mOneBallLeft;
  protected float mOneBallRight;
  protected float mOneBallTop;
  protected float mOneBallBottom;
  public int physicsFrame;

  //******************
  // Member Variables
  //******************
  protected List<PhysShape> mShapes = new List<PhysShape>();
  protected Dictionary<string, SexyVector2> mForces = new Dictionary<string, SexyVector2>();

  protected HashSet<CollisionPair> mCollisions = new HashSet<CollisionPair>();
  protected List<PhysShape> mLineCollisions = new List<PhysShape>();
  protected List<CollisionInfo> mCollisionInfoList = new List<CollisionInfo>();
  protected List<PhysShape> mOneBallObjs = new List<PhysShape>();

  private HashSet<MonoBehaviour> _tmpUserData = new HashSet<MonoBehaviour>();
  private List<PhysShape> _tmpLineCollisions = new List<PhysShape>();

  // Resets all the values of the object
  public void Reset() {
    mShapes.Clear();
    mForces.Clear();
    mCollisions.Clear();
    mLineCollisions.Clear();
    mCollisionInfoList.Clear();
    mOneBallObjs.Clear();

    mInOneBallUpdate = false;
    mOneBallLeft = 0.0f;
    mOneBallRight = 0.0f;
    mOneBallTop = 0.0f;
    mOneBallBottom = 0.0f;
    physicsFrame = 0;
  }

  // Update the physics world.
  public void UpdateWorld(float inDt) {
    physicsFrame++;

    int size = mShapes.Count;
    for (int a = 0; a < size; a++) {
      PhysShape obj = mShapes[a];
      // The velocity is captured before forces are applied, so mLastVelocity holds last frame's
      // value.
      obj.mLastVelocity = new SexyVector2( obj.mvx, obj.mvy );
    }

    // Update the position of the balls just once
    IntegrateForces(inDt);
    UpdateShapes(inDt);
    // All the interacting will be in here!
    CheckCollisions(inDt);

    size = mShapes.Count;
    for (int a = 0; a < size; a++) {
      PhysShape shape = mShapes[a];

      if (shape is PhysShapePoly) {
        var poly = (PhysShapePoly)shape;
        if ( Managers.physLibManager.debugDraw ) poly.DebugDraw();
      }

      // Moving balls not resolved in CheckCollisions still advance here.
      if (shape.mObjType == PhysCommon.PhysShapeType.ePhysShapeType_Circle && shape.CanMove()) {
        PhysShapeCircle ball = (PhysShapeCircle)shape;
        if ( ball != null && !ball.mDidCollideUpdate ) ball.DoNonCollideUpdate(inDt);
      }

      if ( Managers.physLibManager.debugDraw && mShapes[a] is PhysShapeCircle )
        ((PhysShapeCircle)mShapes[a]).DebugDraw();
    }
  }

  // loads relevant shapes into mOneBallObjs
  public void BeginUpdateOneBall( PhysShapeCircle iBall ) {
    float left = iBall.mLeft - 3.5714285f;
    float right = iBall.mRight + 3.5714285f;
    float top = iBall.mTop - 3.5714285f;
    float bottom = iBall.mBottom + 3.5714285f;

    mOneBallObjs.Clear();
    mOneBallLeft = left;
    mOneBallRight = right;
    mOneBallTop = top;
    mOneBallBottom = bottom;

    int size = mShapes.Count;
    for ( int a = 0; a < size; a++ ) {
      PhysShape curObj = mShapes[a];

      if ( curObj != iBall && curObj.CheckRectCollision( left, top, right, bottom ) )
        mOneBallObjs.Add( curObj );
    }
  }

  public bool UpdateOneBall( float inDt, PhysShapeCircle iBall, ref SexyVector2 oFirstCollidePos, HashSet<MonoBehaviour> collisionObjectList ) {
    // Apply forces independently to reduce cpu usage
    mInOneBallUpdate = true;

    foreach ( KeyValuePair<string, SexyVector2> pair in mForces ) {
      SexyVector2 force = pair.Value;

      if ( iBall.GetActive() && iBall.CanMove() )
        iBall.ModVelocity( inDt, force.x, force.y );
    }

    iBall.Update(inDt);

    bool hadCollision = false;
    mLineCollisions.Clear();

    // The cached candidates are refreshed only once the ball leaves the padded region recorded at
    // the last rebuild.
    if (iBall.mRight > mOneBallRight ||
        iBall.mLeft < mOneBallLeft ||
        iBall.mTop < mOneBallTop ||
        iBall.mBottom > mOneBallBottom) {
      BeginUpdateOneBall( iBall );
    }

    _tmpLineCollisions.Clear();
    var localListJic = _tmpLineCollisions;

    int size = mOneBallObjs.Count;
    for (int a = 0; a < size; a++)
    {
      PhysShape curObj = mOneBallObjs[a];
      if ( curObj == iBall ) continue;
      if ( !curObj.IsCollidable() ) continue;
      if ( !curObj.CheckRectCollision( (PhysShape)iBall ) ) continue;

      switch (curObj.mObjType) {
        case PhysCommon.PhysShapeType.ePhysShapeType_Circle:
          localListJic.Add( curObj );
          break;
        case PhysCommon.PhysShapeType.ePhysShapeType_Line:
        case PhysCommon.PhysShapeType.ePhysShapeType_Poly:
          localListJic.Add( curObj );
          break;
        default:
          break;
      }
    }

    int lineSize = localListJic.Count;
    for (int a = 0; a < lineSize; a++) {
      PhysShape obj = localListJic[a];
      mLineCollisions.Add(obj);
    }

    if (mLineCollisions.Count > 0) {
      _tmpUserData.Clear();
      SexyVector2 firstCollidePos;

      hadCollision = iBall.DoCollideUpdate(inDt, mLineCollisions, out firstCollidePos, _tmpUserData);

      if ( hadCollision ) {
        // oFirstCollidePos and collisionObjectList change only when a hit occurred.
        oFirstCollidePos = firstCollidePos;
        collisionObjectList.UnionWith( _tmpUserData );
      }
    }

    if (!iBall.mDidCollideUpdate)
      iBall.DoNonCollideUpdate(inDt);

    mInOneBallUpdate = false;

    return hadCollision;
  }

  // Returns the total list of physics objects
  public List<PhysShape> GetActiveShapes() {
    return mShapes;
  }

  // SetForce assigns a force to its own key on the dictionary to worry about
  //  later.  This allows forces to be overridden/deleted/replaced later.
  public void SetForce( string in_name, SexyVector2 in_v ) {
    mForces[in_name] = in_v;
  }
  // Sending a Name and iForce for the key and value of the dictionary
  //  That allows this function to take the vector associated with that key
  //  and return it
  public SexyVector2 GetForce( string iName ) {
    SexyVector2 result;
    bool found = mForces.TryGetValue( iName, out result );
    // A missing key yields a zero vector.
    if ( !found )
      result = new SexyVector2();

    return result;
  }

  public void RemoveForce( string iName ) {
    mForces.Remove( iName );
  }

  public List<CollisionInfo> GetCollisionInfoList() {
    return mCollisionInfoList;
  }

  // Defines a new shape and adds it to the list of stuff to do stuff with.
  public PhysShape CreateShape(PhysCommon.PhysShapeType in_type, bool in_resolvable) {
    switch(in_type) {
      case PhysCommon.PhysShapeType.ePhysShapeType_Circle:
        return CreateShape_Circle( in_resolvable );
      case PhysCommon.PhysShapeType.ePhysShapeType_Line:
        return CreateShape_Line( in_resolvable );
      case PhysCommon.PhysShapeType.ePhysShapeType_Poly:
        return CreateShape_Poly( in_resolvable );
    }

    // An unknown type adds no shape.
    return null;
  }

  public PhysShapeCircle CreateShape_Circle( bool in_resolvable ) {
    PhysShapeCircle shape = new PhysShapeCircle( this, in_resolvable );
    addObj( shape );
    return shape;
  }

  public PhysShapeLine CreateShape_Line( bool in_resolvable ) {
    PhysShapeLine shape = new PhysShapeLine( this, in_resolvable );
    addObj( shape );
    return shape;
  }

  public PhysShapePoly CreateShape_Poly( bool in_resolvable ) {
    PhysShapePoly shape = new PhysShapePoly( this, in_resolvable );
    addObj( shape );
    return shape;
  }

  public void AddShape( PhysShape iObj ) {
    if ( iObj != null )
      addObj( iObj );
  }

  public void RemoveShape( PhysShape iObj ) {
    if ( iObj != null ) {
      removeObj( iObj );
    }
  }

  public void EnableMovement( PhysShape iObj ) {
    iObj.mUseInfluences = true;
  }

  public void DisableMovement( PhysShape iObj ) {
    iObj.mUseInfluences = false;
  }

  private void RespondIfNewCollision( PhysShape io_collider, PhysShape io_collidee, float impactParameter ) {
    var lastFrame = io_collidee.GetPhysicsFrameLastCollidedWith( io_collider );
    // A sound plays only if the pair did not collide in this frame or the previous one (-1 means
    // never). Example: last hit at frame 10 means no sound at 11 and a sound at 12. Registration
    // always happens, so continuous contact stays silent.
    if ( lastFrame == -1 || lastFrame < physicsFrame - 1 ) {
      Managers.soundManager.HandleCollision( io_collider, io_collidee, impactParameter );
    }
    io_collider.RegisterCollisionWith( io_collidee, physicsFrame );
    io_collidee.RegisterCollisionWith( io_collider, physicsFrame );
  }

  public void HandleCollision( PhysShape io_collider, PhysShape io_collidee, float impactParameter ) {
    // During a single-ball update, no sounds, registrations or CollisionInfo entries are produced.
    // UpdateOneBall reports hits through its own set instead.
    if ( mInOneBallUpdate ) return;

    RespondIfNewCollision( io_collider, io_collidee, impactParameter );

    bool io_canCollide = ( io_collider.mObjType == PhysCommon.PhysShapeType.ePhysShapeType_Circle ) && io_collider.CanMove();
    bool io_canBeCollided = ( io_collidee.mObjType == PhysCommon.PhysShapeType.ePhysShapeType_Circle ) && io_collidee.CanMove();

    var userDataCollider = io_collider.GetUserData() as PegglePhysicsComponent;
    var userDataCollidee = io_collidee.GetUserData() as PegglePhysicsComponent;

    // When user data is present, only Ball or SlimeDrop components count as the moving side.
    if ( userDataCollider != null ) io_canCollide &= userDataCollider is Ball || userDataCollider is SlimeDrop;
    if ( userDataCollidee != null ) io_canBeCollided &= userDataCollidee is Ball || userDataCollidee is SlimeDrop;

    var shouldHandleColliderCollision = userDataCollider != null ? userDataCollider.canHandleCollisions : false;
    var shouldHandleColliddeCollision = userDataCollidee != null ? userDataCollidee.canHandleCollisions : false;

    if ( !io_canCollide && !io_canBeCollided && !shouldHandleColliderCollision && !shouldHandleColliddeCollision ) {
      return;
    }

    if (io_canCollide) {
      mCollisionInfoList.Add(new CollisionInfo((PhysShapeCircle)io_collider, io_collidee));
    } else {
      mCollisionInfoList.Add(new CollisionInfo((PhysShapeCircle)io_collidee, io_collider));
    }

    // Each side's OnCollision receives the other shape.
    PhysShape physObjCollider = io_canCollide ? io_collidee : io_collider;
    var peggleComponentCollider = physObjCollider.GetUserData() as PegglePhysicsComponent;

    PhysShape physObjCollidee = io_canCollide ? io_collider : io_collidee;
    var peggleComponentCollidee = (PegglePhysicsComponent)physObjCollidee.GetUserData();

    if ( peggleComponentCollider != null )
      peggleComponentCollider.OnCollision( physObjCollidee );

    peggleComponentCollidee.OnCollision( physObjCollider );
  }

  protected void addObj(PhysShape iObj) {
    mShapes.Add( iObj );
    iObj.mShapeContainer = this;
  }

  protected void removeObj(PhysShape iObj) {
    mShapes.Remove( iObj );
    iObj.mShapeContainer = null;
  }

  protected void IntegrateForces(float iDT) {
    //foreach entry in the dictionary...
    foreach (KeyValuePair<string, SexyVector2> pair in mForces) {
      SexyVector2 force = pair.Value;

      // Add velocity proportionate to the length of the time step.
      int size = mShapes.Count;
      for (int a = 0; a < size; a++) {
        PhysShape obj = mShapes[a];

        if (obj.GetActive() && obj.CanMove())
          obj.ModVelocity( iDT, force.x, force.y );
      }
    }
  }

  protected void UpdateShapes(float inDt) {

    int size = mShapes.Count;
    for (int a = 0; a < size; a++) {
      PhysShape obj = mShapes[a];
      obj.Update(inDt);
    }
  }

  protected void GeneratePotentialCollisionList() {
    int size = mShapes.Count;
    for (int a = 0; a < size; a++) {
      PhysShape NumOne = mShapes[a];

      if (NumOne.mObjType == PhysCommon.PhysShapeType.ePhysShapeType_Circle &&
          NumOne.CanMove()) {
        int sizeb = mShapes.Count;

        for (int b = 0; b < sizeb; b++) {
          PhysShape NumTwo = mShapes[b];

          // Only movable circles act as NumOne. When two movable circles meet, both (A,B) and
          // (B,A) get built. CollisionPair orders them the same way, and the struct's default
          // equality compares b1 and b2, so the HashSet keeps a single entry.
          if (NumOne != NumTwo && NumOne.CheckRectCollision(NumTwo))
            mCollisions.Add( new CollisionPair( NumOne, NumTwo ) );
        }
      }
    }
  }
  // Checks all the objects against all the their collisions, line
  // collisions are added to a list of line collisions that are processed
  // by any collisions with circles.  A list of circle-circle collisions is
  // generated following the sweep of a given circle.  While a more optimized
  // approach would be to go through everything exactly twice ( once for line
  // collisions, once for circle-circle collisions ), this seems to be the
  // most intuitive, because rather than groping around for circle stuff, it
  // batches out the circle collisions to be processed immediately.
  //
  protected void CheckCollisions(float inDt, bool in_standardCollisionReport = true) {
    mLineCollisions.Clear();

    // Passing false keeps earlier entries in the list.
    if ( in_standardCollisionReport )
      mCollisionInfoList.Clear();

    PhysShapeCircle lastBall = null;
    GeneratePotentialCollisionList();

    foreach ( CollisionPair pair in mCollisions ) {
      PhysShape NumOneObj = pair.b1;
      PhysShape NumTwoObj = pair.b2;

      PhysShapeCircle NumOne = (PhysShapeCircle)NumOneObj;

      if (NumOne != lastBall) {

        if (lastBall != null) {
          // We've entered a new ball, so we need to apply collisions up to this point in the pass.
          SexyVector2 v;
          lastBall.DoCollideUpdate(inDt, mLineCollisions, out v, null);
          mLineCollisions.Clear();
        }
        // The flush below relies on pairs with the same b1 arriving one after another. Whenever b1
        // changes, the obstacles gathered so far are resolved against the previous ball in one
        // DoCollideUpdate call. After that the list starts over.
        lastBall = NumOne;
      }

      if (!NumOne.IsCollidableWith( NumTwoObj ))
        continue;

      switch (NumTwoObj.mObjType) {
          // Two balls!
        case PhysCommon.PhysShapeType.ePhysShapeType_Circle:
          if (NumTwoObj.CanMove()) {
            PhysShapeCircle NumTwo = (PhysShapeCircle)NumTwoObj;
            NumOne.CheckBallCollision(NumTwo);
          } else {
            // A circle that can't move is treated like a static obstacle.
            mLineCollisions.Add(NumTwoObj);
          }
          break;

          // A circle against a line or a poly!
        case PhysCommon.PhysShapeType.ePhysShapeType_Line:
        case PhysCommon.PhysShapeType.ePhysShapeType_Poly:
          mLineCollisions.Add(NumTwoObj);
          break;

        default:
          break;
      }
    }

    // Process the last circle that didn't get processed in the loop.
    if (lastBall != null) {
      SexyVector2 v;
      lastBall.DoCollideUpdate(inDt, mLineCollisions, out v, null);
      mLineCollisions.Clear();
    }

    // The pair set is rebuilt every pass.
    mCollisions.Clear();
  }
}

public struct CollisionPair {
  // if o_1 can be moved, it should go first, otherwise, whichever one has the highest
  // sort ID gets priority, such that the oldest objects are always at the front.

  public PhysShape b1, b2;

  public CollisionPair( PhysShape in_pb1, PhysShape in_pb2 ) {
    var in_pb1_moves = ( in_pb1.GetObjType() == PhysCommon.PhysShapeType.ePhysShapeType_Circle && in_pb1.CanMove() );
    var in_pb2_moves = ( in_pb2.GetObjType() == PhysCommon.PhysShapeType.ePhysShapeType_Circle && in_pb2.CanMove() );

    // This ordering makes b1 a movable circle whenever either shape is one, which CheckCollisions
    // relies on when it casts b1. Between two movers, the lower sort ID goes first. When neither
    // moves, the pair is always swapped.
    if ( !in_pb1_moves ) {
      b1 = in_pb2;
      b2 = in_pb1;
    } else
    if ( !in_pb2_moves ) {
      b1 = in_pb1;
      b2 = in_pb2;
    } else
    if ( in_pb1.GetSortID() < in_pb2.GetSortID() ) {
      b1 = in_pb1;
      b2 = in_pb2;
    } else {
      b1 = in_pb2;
      b2 = in_pb1;
    }
  }

  public override string ToString() {
    return string.Format( "Collision pair: ({0},{1})", b1.GetSortID(), b2.GetSortID() );
  }

  public static bool operator >(CollisionPair me, CollisionPair in_v) {
    // Pairs are ordered by b1's sort ID first. With a shared b1, they are ordered by b2's type,
    // then by b2's sort ID.
    if ( me.b1 == in_v.b1 ) {
      if ( me.b2.GetObjType() != in_v.b2.GetObjType() ) return me.b2.GetObjType() > in_v.b2.GetObjType();
      return me.b2.GetSortID() > in_v.b2.GetSortID();
    }
    return me.b1.GetSortID() > in_v.b1.GetSortID();
  }

  public static bool operator <(CollisionPair me, CollisionPair in_v) {
    if ( me.b1 == in_v.b1 ) {
      if ( me.b2.GetObjType() != in_v.b2.GetObjType() ) return me.b2.GetObjType() < in_v.b2.GetObjType();
      return me.b2.GetSortID() < in_v.b2.GetSortID();
    }
    return me.b1.GetSortID() < in_v.b1.GetSortID();
  }
}

public class CollisionInfo {
  public PhysShapeCircle mBall;
  public PhysShape mObj;

  public CollisionInfo() { }
  public CollisionInfo(PhysShapeCircle in_Ball, PhysShape in_Obj) {
    mBall = in_Ball;
    mObj = in_Obj;
  }
}
