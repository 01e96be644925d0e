/*
 * Models a movable straight segment as a collision shape for circles moving along a direction
 * vector. Init derives a unit normal and a plane offset from the two endpoints, and the collision
 * tests use them to measure signed distance. SetPos and Translate reuse that normal and only shift
 * the offset and bounding box. CheckCollision is the main entry point: a coarse box reject, then a
 * resting-overlap test, then time-of-impact tests against the edge and the endpoints. Results come
 * back as contact position, surface normal and the line's velocity along that normal.
 */
using System;
using UnityEngine;

public class PhysShapeLine : PhysShape
{
	/// <summary>
	/// Endpoint-to-endpoint offset, fixed by Init; SetPos rebuilds the second endpoint from it.
	/// </summary>
	public float mdx;

	public float mdy;

	public float mx1;

	public float mx2;

	public float my1;

	public float my2;

	/// <summary>
	/// Unit normal, rotated from (x1,y1)-&gt;(x2,y2); it is not recomputed on moves.
	/// </summary>
	protected SexyVector2 mNormal;

	/// <summary>
	/// Plane offset, the negative of p1·normal, so p·mNormal + mPDotN is the signed distance of p
	/// from the infinite line.
	/// </summary>
	protected float mPDotN;

	/// <summary>
	/// True when the segment spans more in y than in x; extent checks then test y against
	/// mTop/mBottom instead of x against mLeft/mRight.
	/// </summary>
	protected bool mVert;

	protected bool mOneWayNormal;

	/// <summary>
	/// Shared by every line; CheckEdgeTimeCollision clears it after one parallel "kiss" hit.
	/// </summary>
	protected static bool mAllowKissCollision;

	protected bool mDisableCollisionResponse;

	public PhysShapeLine() : base(null, false)
	{
		this.mObjType = PhysCommon.PhysShapeType.ePhysShapeType_Line;
		this.mDisableCollisionResponse = false;
		this.mOneWayNormal = false;
		this.mvx = 0f;
		this.mvy = 0f;
	}

	public PhysShapeLine(PhysShapeContainer in_container, bool in_resolvable) : base(in_container, in_resolvable)
	{
		this.mObjType = PhysCommon.PhysShapeType.ePhysShapeType_Line;
		this.mDisableCollisionResponse = false;
		this.mOneWayNormal = false;
		this.mvx = 0f;
		this.mvy = 0f;
	}

	public PhysShapeLine(PhysShapeContainer in_container, bool in_resolvable, float in_x1, float in_y1, float in_x2, float in_y2) : base(in_container, in_resolvable)
	{
		this.mObjType = PhysCommon.PhysShapeType.ePhysShapeType_Line;
		this.mDisableCollisionResponse = false;
		this.mOneWayNormal = false;
		this.mvx = 0f;
		this.mvy = 0f;
		this.Init(in_x1, in_y1, in_x2, in_y2);
	}

	/// <summary>
	/// Projects the line's own velocity onto the contact normal, so only motion toward or away from
	/// the circle is reported.
	/// </summary>
	public void CalcEdgeHitVelocity(SexyVector2 io_Normal, out SexyVector2 io_Velocity)
	{
		SexyVector2 lNormal = new SexyVector2(this.mvx, this.mvy);
		io_Velocity = io_Normal * lNormal.Dot(io_Normal);
	}

	public void CalcVertexHitVelocity(SexyVector2 io_p, out SexyVector2 io_Velocity)
	{
		SexyVector2 lNormal = new SexyVector2(this.mvx, this.mvy);
		io_Velocity = io_p * lNormal.Dot(io_p);
	}

	/// <summary>
	/// Solves |orig + dir*t - P|² = r'² for a vertex P, using a radius shrunk by the small margin
	/// constant, and keeps the smaller root. It accepts the root only if it lies in [0, io_t), so a
	/// later vertex or edge test can only replace an earlier hit.
	/// </summary>
	public bool CheckVertexTimeCollision(SexyVector2 io_orig, SexyVector2 io_dir, float in_r, ref float io_t, out SexyVector2 io_IntersectPos, float in_x, float in_y, out SexyVector2 io_Normal, out SexyVector2 io_Velocity)
	{
		io_IntersectPos = new SexyVector2();
		io_Normal = new SexyVector2();
		io_Velocity = new SexyVector2();
		SexyVector2 l_OMinusP = new SexyVector2(io_orig.x - in_x, io_orig.y - in_y);
		float l_fR = in_r - 0.0017857143f;
		float l_A = io_dir.Dot(io_dir);
		float l_B = 2f * l_OMinusP.Dot(io_dir);
		float l_C = l_OMinusP.Dot(l_OMinusP) - l_fR * l_fR;
		float l_Det = l_B * l_B - 4f * l_A * l_C;
		if (l_Det < 0f)
		{
			return false;
		}
		l_Det = Mathf.Sqrt(l_Det);
		float l_t = (-l_B - l_Det) / (2f * l_A);
		bool result;
		if (l_t >= 0f && l_t < io_t)
		{
			// Backs the hit off by the margin, converted from distance to t units by dividing by
			// |dir|.
			l_t -= 0.0017857143f / io_dir.Magnitude();
			io_IntersectPos = io_orig + io_dir * l_t;
			if (l_t <= 0f)
			{
				l_t = 0f;
			}
			io_t = l_t;
			l_OMinusP = io_IntersectPos - new SexyVector2(in_x, in_y);
			// The normal points from the vertex to the circle centre at contact.
			io_Normal = l_OMinusP.Normalize();
			this.CalcVertexHitVelocity(io_Normal, out io_Velocity);
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool CheckEdgeTimeCollision(SexyVector2 iOrig, SexyVector2 iDir, float in_rad, out SexyVector2 io_IntersectPos, out SexyVector2 io_Normal, out SexyVector2 io_Velocity, ref float t)
	{
		io_Normal = new SexyVector2();
		io_IntersectPos = new SexyVector2();
		io_Velocity = new SexyVector2();
		SexyVector2 l_n = this.mNormal;
		float l_pdotN = this.mPDotN;
		// With a two-sided line, flips the normal toward the circle's side so the approach test
		// below works from either side.
		if (!this.mOneWayNormal && (iOrig - new SexyVector2(this.mx1, this.my1)).Dot(l_n) < 0f)
		{
			l_n *= -1f;
			l_pdotN *= -1f;
		}
		// l_d is the approach speed along the normal; a positive value means moving away, so there
		// is no hit.
		float l_d = iDir.Dot(l_n);
		if (l_d > 0f)
		{
			return false;
		}
		// Parallel motion can only touch when the kiss flag is set and the normal is horizontal.
		// In that case the circle must already lie within one radius of the line and inside its
		// extent.
		if (l_d == 0f)
		{
			if (!PhysShapeLine.mAllowKissCollision || l_n.y != 0f)
			{
				return false;
			}
			SexyVector2 l_checkPoint = iOrig - l_n * in_rad;
			bool l_checkOk;
			if (this.mVert)
			{
				l_checkOk = (l_checkPoint.y >= this.mTop && l_checkPoint.y <= this.mBottom);
			}
			else
			{
				l_checkOk = (l_checkPoint.x >= this.mLeft && l_checkPoint.x <= this.mRight);
			}
			if (l_checkOk)
			{
				float l_distFromTargetWall = iOrig.Dot(l_n) + l_pdotN;
				if (Mathf.Abs(l_distFromTargetWall) > in_rad)
				{
					return false;
				}
				t = 0f;
				io_IntersectPos = iOrig;
				io_Normal = l_n;
				io_Velocity = new SexyVector2(0f, 0f);
				PhysShapeLine.mAllowKissCollision = false;
				return true;
			}
		}
		// Signed distance along the path is O·n + pdotN + t·d. Setting it to rad minus the margin
		// gives t. Example: horizontal line y=0 with normal (0,1), origin (0,5), dir (0,-1), rad
		// 1. Then t = (1 - m - 0 - 5)/-1 = 4 + m.
		float l_distToMove = (in_rad - 0.0017857143f - l_pdotN - iOrig.Dot(l_n)) / l_d;
		if (l_distToMove >= 0f && l_distToMove < t)
		{
			SexyVector2 l_chk = iOrig + iDir * l_distToMove;
			// The touching point on the circle is one radius back along the normal from the
			// centre, and it must fall inside the segment's extent.
			SexyVector2 l_hitpt = l_chk - l_n * in_rad;
			bool l_checkOk;
			if (this.mVert)
			{
				l_checkOk = (l_hitpt.y >= this.mTop && l_hitpt.y <= this.mBottom);
			}
			else
			{
				l_checkOk = (l_hitpt.x >= this.mLeft && l_hitpt.x <= this.mRight);
			}
			if (l_checkOk)
			{
				t = l_distToMove;
				// Pushes the reported centre out by the margin so it rests just clear of the line.
				io_IntersectPos = l_chk + l_n * 0.0017857143f;
				io_Normal = l_n;
				this.CalcEdgeHitVelocity(io_Normal, out io_Velocity);
				return true;
			}
		}
		return false;
	}

	public void Init(float in_x1, float in_y1, float in_x2, float in_y2)
	{
		this.mx1 = in_x1;
		this.mx2 = in_x2;
		this.my1 = in_y1;
		this.my2 = in_y2;
		this.mdx = this.mx2 - this.mx1;
		this.mdy = this.my2 - this.my1;
		this.mLeft = this.mx1;
		this.mRight = this.mx2;
		this.mTop = this.my1;
		this.mBottom = this.my2;
		if (this.mRight < this.mLeft)
		{
			float lTmp = this.mLeft;
			this.mLeft = this.mRight;
			this.mRight = lTmp;
		}
		if (this.mBottom < this.mTop)
		{
			float lTmp2 = this.mTop;
			this.mTop = this.mBottom;
			this.mBottom = lTmp2;
		}
		// Chooses the dominant axis for later extent checks.
		if (Math.Abs(in_y1 - in_y2) > Math.Abs(in_x1 - in_x2))
		{
			this.mVert = true;
		}
		else
		{
			this.mVert = false;
		}
		// The normal is (y1-y2, x2-x1). Example: (0,0)-(10,0) gives (0,10) -> (0,1), mPDotN 0,
		// mVert false. A zero-length segment leaves the normal at (0,0).
		float dx = in_y1 - in_y2;
		float dy = in_x2 - in_x1;
		float di = dx * dx + dy * dy;
		float dd = (float)Math.Sqrt((double)di);
		if (dd != 0f)
		{
			this.mNormal.x = dx / dd;
			this.mNormal.y = dy / dd;
		}
		else
		{
			this.mNormal.x = dx;
			this.mNormal.y = dy;
		}
		this.mPDotN = -(in_x1 * this.mNormal.x + in_y1 * this.mNormal.y);
	}

	public override void Translate(float in_dx, float in_dy)
	{
		this.SetPos(this.mx1 + in_dx, this.my1 + in_dy);
	}

	/// <summary>
	/// Moves p1 to the given point and keeps the stored length and normal. Only the plane offset
	/// and sorted bounds are rebuilt, so Init must already have run.
	/// </summary>
	public override void SetPos(float in_x, float in_y)
	{
		this.mx1 = in_x;
		this.my1 = in_y;
		this.mx2 = this.mx1 + this.mdx;
		this.my2 = this.my1 + this.mdy;
		SexyVector2 lTmp = new SexyVector2(this.mx1, this.my1);
		this.mPDotN = -lTmp.Dot(this.mNormal);
		this.mLeft = this.mx1;
		this.mRight = this.mx2;
		this.mTop = this.my1;
		this.mBottom = this.my2;
		if (this.mRight < this.mLeft)
		{
			float lTmp2 = this.mLeft;
			this.mLeft = this.mRight;
			this.mRight = lTmp2;
		}
		if (this.mBottom < this.mTop)
		{
			float lTmp3 = this.mTop;
			this.mTop = this.mBottom;
			this.mBottom = lTmp3;
		}
	}

	public override void SetVelocity(float in_vx, float in_vy)
	{
		this.mvx = in_vx;
		this.mvy = in_vy;
	}

	public override void ModVelocity(float iDT, float iVX, float iVY)
	{
		this.mvx += iDT * iVX;
		this.mvy += iDT * iVY;
	}

	/// <summary>
	/// Parametrises the segment as p1 + t·(p2-p1) and counts the roots of the circle equation that
	/// fall in [0,1]. oP1 gets the larger-t hit when it is valid, otherwise the smaller. Example:
	/// (0,0)-(10,0) with a circle at (5,0) and r=2 gives A=100, B=-100, C=21, det 1600, t 0.7 and
	/// 0.3. That returns 2 with oP1 (7,0).
	/// </summary>
	public int CircleIntersect(float iCX, float iCY, float iR, ref SexyVector2 oP1)
	{
		int l_Ct = 0;
		SexyVector2 P0 = new SexyVector2(this.mx1 - iCX, this.my1 - iCY);
		SexyVector2 P1 = new SexyVector2(this.mx2 - this.mx1, this.my2 - this.my1);
		float A = P1.Dot(P1);
		float B = 2f * P0.Dot(P1);
		float C = P0.Dot(P0) - iR * iR;
		float det = B * B - 4f * A * C;
		int result;
		if (det < 0f)
		{
			result = 0;
		}
		else
		{
			det = Mathf.Sqrt(det);
			float t0 = (-B + det) / (2f * A);
			float t = (-B - det) / (2f * A);
			// Converts P0 back from circle-relative to world coordinates before building hit
			// points.
			P0.x += iCX;
			P0.y += iCY;
			if (t0 >= 0f && t0 <= 1f)
			{
				oP1 = P0 + P1 * t0;
				l_Ct++;
			}
			if (t >= 0f && t <= 1f)
			{
				if (l_Ct == 0)
				{
					oP1 = P0 + P1 * t;
				}
				l_Ct++;
			}
			result = l_Ct;
		}
		return result;
	}

	public bool CheckPenetration(SexyVector2 iOrig, float iRad, out SexyVector2 oIntersectPos, out SexyVector2 oNormal, out SexyVector2 oVelocity)
	{
		oIntersectPos = new SexyVector2();
		oNormal = new SexyVector2();
		oVelocity = new SexyVector2();
		// Overlap is measured against a radius shrunk by the margin, while the box reject below
		// uses the full radius.
		float lFakeRadius = iRad - 0.0017857143f;
		float distFromTargetWall = iOrig.Dot(this.mNormal) + this.mPDotN;
		bool result;
		if (Mathf.Abs(distFromTargetWall) > lFakeRadius)
		{
			result = false;
		}
		else
		{
			SexyVector2 l_iPt0;
			l_iPt0 = default(SexyVector2);
			int l_Ct;
			if (this.mVert)
			{
				if (iOrig.y + iRad < this.mTop || iOrig.y - iRad > this.mBottom)
				{
					result = false;
					return result;
				}
				l_Ct = this.CircleIntersect(iOrig.x, iOrig.y, lFakeRadius, ref l_iPt0);
			}
			else
			{
				if (iOrig.x + iRad < this.mLeft || iOrig.x - iRad > this.mRight)
				{
					result = false;
					return result;
				}
				l_Ct = this.CircleIntersect(iOrig.x, iOrig.y, lFakeRadius, ref l_iPt0);
			}
			// With one crossing, one endpoint lies within the circle. The circle is pushed
			// straight away from the nearer endpoint until it is a margin beyond the full radius.
			if (l_Ct == 0)
			{
				result = false;
			}
			else if (l_Ct == 1)
			{
				SexyVector2 l_normal1 = new SexyVector2(iOrig.x - this.mx1, iOrig.y - this.my1);
				SexyVector2 l_normal2 = new SexyVector2(iOrig.x - this.mx2, iOrig.y - this.my2);
				float dst1 = l_normal1.MagnitudeSquared();
				float dst2 = l_normal2.MagnitudeSquared();
				float diff;
				SexyVector2 n;
				SexyVector2 l_ipt;
				if (dst1 < dst2)
				{
					float ad = Mathf.Sqrt(dst1);
					diff = iRad - ad;
					n = l_normal1 / ad;
					l_ipt = iOrig + n * (diff + 0.0017857143f);
					this.CalcVertexHitVelocity(n, out oVelocity);
					oIntersectPos = l_ipt;
					oNormal = n;
					result = true;
				}
				else
				{
					float ad = Mathf.Sqrt(dst2);
					diff = iRad - ad;
					n = l_normal2 / ad;
					l_ipt = iOrig + n * (diff + 0.0017857143f);
					this.CalcVertexHitVelocity(n, out oVelocity);
					oIntersectPos = l_ipt;
					oNormal = n;
					result = true;
				}
			}
			else
			{
				// With two crossings, the circle straddles the interior of the segment. The push
				// goes along the normal, flipped to the circle's side unless one-way, by radius
				// minus distance.
				if (!this.mOneWayNormal)
				{
					if (distFromTargetWall < 0f)
					{
						oNormal = this.mNormal * -1f;
						distFromTargetWall *= -1f;
					}
					else
					{
						oNormal = this.mNormal;
					}
				}
				else
				{
					oNormal = this.mNormal;
				}
				oIntersectPos = iOrig + oNormal * (iRad - distFromTargetWall);
				this.CalcEdgeHitVelocity(oNormal, out oVelocity);
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the earliest contact. Each time test narrows ioT by ref, so the outputs from the
	/// last test that succeeds belong to the smallest t. Penetration wins outright and sets ioT to
	/// 0.
	/// </summary>
	public bool CheckCollision(SexyVector2 iOrig, SexyVector2 iDir, float iR, ref float ioT, out SexyVector2 oIntersectPos, out SexyVector2 oNormal, out SexyVector2 oVelocity, bool iBothVerts = true)
	{
		oIntersectPos = new SexyVector2();
		oNormal = new SexyVector2();
		oVelocity = new SexyVector2();
		bool result;
		// Coarse reject using the segment's bounds widened by a fixed pad plus the radius.
		if (iOrig.x + iR < this.mLeft - 3.5714285f || iOrig.x - iR > this.mRight + 3.5714285f || iOrig.y + iR < this.mTop - 3.5714285f || iOrig.y - iR > this.mBottom + 3.5714285f)
		{
			result = false;
		}
		else
		{
			SexyVector2 l_outpt;
			SexyVector2 l_outnormal;
			SexyVector2 l_outvel;
			if (this.CheckPenetration(iOrig, iR, out l_outpt, out l_outnormal, out l_outvel))
			{
				oIntersectPos = l_outpt;
				oNormal = l_outnormal;
				oVelocity = l_outvel;
				ioT = 0f;
				result = true;
			}
			else
			{
				bool l_retVal = false;
				if (this.CheckEdgeTimeCollision(iOrig, iDir, iR, out l_outpt, out l_outnormal, out l_outvel, ref ioT))
				{
					oIntersectPos = l_outpt;
					oNormal = l_outnormal;
					oVelocity = l_outvel;
					l_retVal = true;
				}
				if (this.CheckVertexTimeCollision(iOrig, iDir, iR, ref ioT, out l_outpt, this.mx1, this.my1, out l_outnormal, out l_outvel))
				{
					oIntersectPos = l_outpt;
					oNormal = l_outnormal;
					oVelocity = l_outvel;
					l_retVal = true;
				}
				// The second endpoint is tested only when iBothVerts is true.
				if (iBothVerts && this.CheckVertexTimeCollision(iOrig, iDir, iR, ref ioT, out l_outpt, this.mx2, this.my2, out l_outnormal, out l_outvel))
				{
					oIntersectPos = l_outpt;
					oNormal = l_outnormal;
					oVelocity = l_outvel;
					l_retVal = true;
				}
				result = l_retVal;
			}
		}
		return result;
	}

	/// <summary>
	/// Moves the line by velocity times the step, keeping its shape and normal.
	/// </summary>
	public override void DoNonCollideUpdate(float iDT)
	{
		this.Translate(iDT * this.mvx, iDT * this.mvy);
	}

	/// <summary>
	/// Accepts the segment at once if either endpoint has clip code 0, meaning it is inside the
	/// rectangle. It rejects the segment if both endpoints share an outside bit. Otherwise it runs
	/// a separating-axis test on x, y and the segment normal.
	/// </summary>
	public bool IsPartlyInsideRect(Rect iRect)
	{
		float lX0 = this.mx1;
		float lX = this.mx2;
		float lY0 = this.my1;
		float lY = this.my2;
		int code0 = PhysShapeLine.CalcClipCode(lX0, lY0, iRect);
		int code = PhysShapeLine.CalcClipCode(lX, lY, iRect);
		bool result;
		if (code0 == 0 || code == 0)
		{
			result = true;
		}
		else if ((code0 & code) != 0)
		{
			result = false;
		}
		else
		{
			SexyVector2[] points1 = new SexyVector2[]
			{
				new SexyVector2(iRect.x, iRect.y),
				new SexyVector2(iRect.x + iRect.width, iRect.y),
				new SexyVector2(iRect.x, iRect.y + iRect.height),
				new SexyVector2(iRect.x + iRect.width, iRect.y + iRect.height)
			};
			SexyVector2[] points2 = new SexyVector2[]
			{
				new SexyVector2(lX0, lY0),
				new SexyVector2(lX, lY)
			};
			// The third axis need not be unit length, because only the overlap of the projected
			// ranges is compared.
			SexyVector2[] normals = new SexyVector2[]
			{
				new SexyVector2(1f, 0f),
				new SexyVector2(0f, 1f),
				new SexyVector2(lY0 - lY, lX - lX0)
			};
			for (int i = 0; i < 3; i++)
			{
				float minPt1;
				float maxPt1;
				PhysShapeLine.CalcMinMax(points1, 4, normals[i], out minPt1, out maxPt1);
				float minPt2;
				float maxPt2;
				PhysShapeLine.CalcMinMax(points2, 2, normals[i], out minPt2, out maxPt2);
				if (minPt1 > maxPt2 || maxPt1 < minPt2)
				{
					bool lRet = false;
					result = lRet;
					return result;
				}
			}
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Inside the extent on the dominant axis, this returns the perpendicular distance to the
	/// infinite line. Outside it, this returns the distance to the nearer endpoint.
	/// </summary>
	public float GetDistanceFromPoint(float iX, float iY)
	{
		bool inSegment;
		if (this.mVert)
		{
			inSegment = (iY >= this.mTop && iY <= this.mBottom);
		}
		else
		{
			inSegment = (iX >= this.mLeft && iX <= this.mRight);
		}
		float result;
		if (inSegment)
		{
			SexyVector2 iOrig = new SexyVector2(iX, iY);
			float distFromWall = Mathf.Abs(iOrig.Dot(this.mNormal) + this.mPDotN);
			result = distFromWall;
		}
		else
		{
			float dist1Sq = PhysCommon.distsqr(iX, iY, this.mx1, this.my1);
			float dist2Sq = PhysCommon.distsqr(iX, iY, this.mx2, this.my2);
			if (dist1Sq < dist2Sq)
			{
				result = Mathf.Sqrt(dist1Sq);
			}
			else
			{
				result = Mathf.Sqrt(dist2Sq);
			}
		}
		return result;
	}

	public override float GetXPos()
	{
		return this.mx1;
	}

	public override float GetYPos()
	{
		return this.my1;
	}

	public bool IsOneWayNormal()
	{
		return this.mOneWayNormal;
	}

	public void SetOneWayNormal(bool in_b)
	{
		this.mOneWayNormal = in_b;
	}

	public float GetX1()
	{
		return this.mx1;
	}

	public float GetX2()
	{
		return this.mx2;
	}

	public float GetY1()
	{
		return this.my1;
	}

	public float GetY2()
	{
		return this.my2;
	}

	public SexyVector2 GetNormal()
	{
		return this.mNormal;
	}

	public bool GetAllowKissCollision()
	{
		return PhysShapeLine.mAllowKissCollision;
	}

	public static void SetAllowKissCollision(bool in_allow)
	{
		PhysShapeLine.mAllowKissCollision = in_allow;
	}

	public void DisableCollisionResponse(bool iDisable)
	{
		this.mDisableCollisionResponse = iDisable;
	}

	public bool CollisionResponseDisabled()
	{
		return this.mDisableCollisionResponse;
	}

	/// <summary>
	/// Bits: 1 left of x, 2 below rect.y, 4 right of x+width, 8 beyond y+height.
	/// </summary>
	private static int CalcClipCode(float iX, float iY, Rect iRect)
	{
		int lClipCode = 0;
		if (iX < iRect.x)
		{
			lClipCode |= 1;
		}
		if (iY < iRect.y)
		{
			lClipCode |= 2;
		}
		if (iX > iRect.x + iRect.width)
		{
			lClipCode |= 4;
		}
		if (iY > iRect.y + iRect.height)
		{
			lClipCode |= 8;
		}
		return lClipCode;
	}

	/// <summary>
	/// Starts from ±1e10 so the first projection sets both bounds; iNum limits how many points are
	/// read.
	/// </summary>
	private static void CalcMinMax(SexyVector2[] iPts, int iNum, SexyVector2 in_n, out float oMin, out float oMax)
	{
		oMin = 1E+10f;
		oMax = -1E+10f;
		for (int i = 0; i < iNum; i++)
		{
			float proj = iPts[i].Dot(in_n);
			if (proj < oMin)
			{
				oMin = proj;
			}
			if (proj > oMax)
			{
				oMax = proj;
			}
		}
	}

	/// <summary>
	/// Draws the current segment in blue in the XY plane.
	/// </summary>
	public void DebugDraw()
	{
		Vector3 lP1 = new Vector3(this.mx1, this.my1, 0f);
		Vector3 lP2 = new Vector3(this.mx2, this.my2, 0f);
		PDebug.DrawLine(lP1, lP2, Color.blue);
	}
}
