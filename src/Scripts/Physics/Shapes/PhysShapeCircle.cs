using System;
using System.Collections.Generic;
using UnityEngine;

/// @file
/// @brief Physics Shape Circle which is a ball
public class PhysShapeCircle : PhysShape
{
	protected static float sDefRadius = 6f;
	
	protected int mStopTime;
	protected int mBallId;
	protected float mx;
	protected float my;
	protected float mox;
	protected float moy;
	protected float mRadius;
	internal bool mDidCollideUpdate;
	
	protected bool mIsSliding;
	protected bool mWasSliding;
	public float mSlideDrag;
	
	protected IPhysCollisionForceStrategy mCollisionForceStrategy;
	
	protected int mHolePause;
	protected PhysShape mHoleOut;
	
	protected bool mWrapAround;
	protected bool mCollisionResponseDisabled;
	protected bool mCollidesWithOtherBalls;
	
	protected bool mHadMinorMovement;
	
	protected SexyVector2 mCollideNormal;

	protected bool mHadCollisionThisUpdate;

	// constructor

	/// default constructor in_r value 6, normal ball physics
	/// resolvable false means that it is a zero influence ball. "PhysCircle mBall(this, true)" as an example
	public PhysShapeCircle(PhysShapeContainer io_container, bool in_resolvable) : base(io_container,in_resolvable)
    {
		mBallId = mSortId;
		mObjType = PhysCommon.PhysShapeType.ePhysShapeType_Circle;
		mStopTime = 0;
		mRadius = sDefRadius;
		mox = moy = 0f;
		mHolePause = 0;
		mHadCollisionThisUpdate = false;
		mIsSliding = false;
		mWasSliding = false;
		
		mWrapAround = false;
		
		mCollidesWithOtherBalls = true;
		mCollisionResponseDisabled = false;
	
		mHadMinorMovement = false;
		
        StandardCollisionForceStrategy strategy = new StandardCollisionForceStrategy();
        mCollisionForceStrategy = strategy;

		mx = my = 0f;
		mLeft = mx - mRadius;
		mRight = mx + mRadius;
		mTop = my - mRadius;
		mBottom = my + mRadius;
		mvx = mvy = 0f;
    }
	
	//override the element set position so that 
	public override void SetPos(float in_x, float in_y)
	{
        mx = in_x;
        my = in_y;
        mLeft = mx - mRadius;
        mRight = mx + mRadius;
        mTop = my - mRadius;
        mBottom = my + mRadius;
	}

	//new override of translate so that we can set x and y of the ball according to the new
	//normal of the directions.
	public override void Translate(float in_dx, float in_dy)
	{
		mx += in_dx;
		my += in_dy;
		mLeft += in_dx;
		mRight += in_dx;
		mTop += in_dy;
		mBottom += in_dy;
    }

    public void SetSlidingDrag(float val)
    {
		mSlideDrag = val;
	}
	
	public override SexyVector2 GetCenter()
	{
		return new SexyVector2(mx, my);
	}
	
	//sets the absolute position and the current position
	public void SetAbsPos(float in_x, float in_y)
	{
        SetPos(in_x, in_y);
        mox = mx;
        moy = my;
	}

	//this function only gets used inside of the pegglefallthrough.cs file for move ball
	//to hole.  It is used to make the object look like it was brought into the new location
	//based on the inDelay value.

	public void SetHoleOut(PhysShape io_Out, int in_Delay)
	{
		if (in_Delay > 0)
		{
	 		SetActive(false);
			mHolePause = in_Delay;
			mHoleOut = io_Out;
		}
		// Without a delay the ball is instantly moved to the target
		else
		{
	 		SetAbsPos(io_Out.GetXPos(), io_Out.GetYPos());
		}
	}

	public override void Update(float in_dt)
	{
		mWasSliding = mIsSliding;
		mIsSliding = false;
		
		if (!mUseInfluences)
		{
			mox = mx;    
			moy = my; 
			base.Update(in_dt);
			mDidCollideUpdate = true;
			return;
		}
		
		base.Update(in_dt);
        
		mox = mx;
		moy = my;
		
		if (mHolePause > 0)
		{
			// make sure that we aren't stopping
			mStopTime = 0;
			
			mHolePause--;
			if (mHolePause == 0)
			{
				SetActive(true);
				
				// if we were going to a hole and got there, set the position to directly be on the hole position
				if (mHoleOut != null)
				{
					SetAbsPos(mHoleOut.GetXPos(), mHoleOut.GetYPos());
					mHoleOut = null;
				}
			}
			else
			{
				mDidCollideUpdate = true;
				return;
			}
		}

		float vx = mvx;
		float vy = mvy;
		
		// Cap to PHYS_MAX_VELOCITY
		if (vx * vx + vy * vy > PhysCommon.PHYS_MAX_VELOCITY * PhysCommon.PHYS_MAX_VELOCITY)
		{
			SexyVector2 caped;
            SexyVector2 vectorToNormalize = new SexyVector2(vx, vy);
            caped = vectorToNormalize.Normalize() * PhysCommon.PHYS_MAX_VELOCITY;
			vx = mvx = caped.x;
			vy = mvy = caped.y;
		}
		
		mLeft = mx - mRadius + ((in_dt * (vx < 0 ? vx : 0.0f)));
		mRight = mx + mRadius + ((in_dt * (vx > 0 ? vx : 0.0f)));
		mTop = my - mRadius + ((in_dt * (vy < 0  ? vy : 0.0f)));
		mBottom = my + mRadius + ((in_dt * (vy > 0  ? vy : 0.0f)));
		mDidCollideUpdate = false;
	}

	/// assume it is a round ball
	public override float GetXPos()
    {
		return mx;
	}

	/// assume it is a round ball
	public override float GetYPos()
    {
		return my;
	}

	// Checks that both this shape and the other one are collidable.
	public override bool IsCollidableWith(PhysShape in_Obj)
	{
		return mCollidable && in_Obj.IsCollidable();
	}

	// this function only compares the ball to another ball and checks for a collision
	public bool CheckBallCollision(PhysShapeCircle io_Ball)
	{
		float r0 = mRadius;
		float r1 = io_Ball.mRadius;
		float dx = mx - io_Ball.mx;
		float dy = my - io_Ball.my;
		float squaredDist = dx * dx + dy * dy;
		float squaredRad = (r0 + r1 - 1f / 560f) * (r0 + r1 - 1f / 560f);
		
		if (squaredDist <= squaredRad)
		{
			DoBallCollision(io_Ball);
			return true;
		}
		
		return false;
	}

	public bool CheckCollision(SexyVector2 in_orig, SexyVector2 in_dir, float in_r, ref float io_t, out SexyVector2 io_IntersectPos)
	{
        io_IntersectPos = new SexyVector2();
		
		float objectRadius = in_r + mRadius - 0.001f;
		float objectRadius2 = objectRadius * objectRadius;

		SexyVector2 posCenterBall = new SexyVector2(mx, my);
		
		SexyVector2 posDelta = in_orig - posCenterBall;
		if (posDelta.Dot(posDelta) < objectRadius2)
		{
			io_t = 0;
			io_IntersectPos = in_orig;
			return true;
		}
		
		float a = in_dir.Dot(in_dir);
		float b = 2 * posDelta.Dot(in_dir);
		float c = in_orig.Dot(in_orig) + posCenterBall.Dot(posCenterBall) - 2 * in_orig.Dot(posCenterBall) - objectRadius2;
		float disc = b * b - 4 * a * c;
		
		if (disc < 0)
		{
			return false;
		}
		
	    disc = Mathf.Sqrt(disc);
		
		float t0 = (-b - disc) / (2 * a);
		if(t0 < 0)
		{
			t0 = (-b + disc) / (2 * a);
		}
		
		if (!(t0 >= 0 && t0 < io_t))
		{
			return false;
		}

		io_t = t0;
		io_IntersectPos = in_orig +  in_dir *  io_t;
		return true;
	}

	/// <summary>
	/// Does the collide update.
	/// </summary>
	/// <param name='inDt'>
	/// how long the window of collision check is. Also how long between the start and the finish of this piece of
	/// collision physics. 
	/// </param>
	/// <param name='io_Objects'>
	/// All the other shapes in the world and what they interact with
	/// </param>
	/// <param name='o_FirstCollidePos'>
	/// The position of the first impact this pegglefallthrough ball makes.
	/// </param>
	/// <param name='o_UserData'>
	/// Hashmap of all the things that this shape has impacted with, to consider in same tick collisions.
	/// </param>
	public bool DoCollideUpdate(float inDt, List<PhysShape> io_Objects, out SexyVector2 o_FirstCollidePos, HashSet<MonoBehaviour> o_UserData)
	{
		o_FirstCollidePos = new SexyVector2();
		
		if (!mUseInfluences || !mCollidable)
		{
			return false;
		}

		bool result = false;

		mDidCollideUpdate = true;

		float remainingTime = inDt;
		float t = inDt;

		// Collide with kisses too
		PhysShapeLine.SetAllowKissCollision(true);

		// A couple of passes always helps
		int numObjects = io_Objects.Count;

		bool didSetFirstCollide = false;
		
		PhysShape lastObjectCollidedWith = null;
		
		// This is stupid in some cases, but for the purposes of a general purpose physics engine,
		// we just have to run it through a simulation step in granular fashion
		int iterations = Mathf.Max((int) (10 * inDt / 0.02f), 1);
		for (int it = 0; it < iterations; ++it)
		{
			PhysShape collidedObject = null;

			SexyVector2 position = new SexyVector2(mx, my);
			SexyVector2 velocity = new SexyVector2(mvx, mvy);
			
			SexyVector2 position_to_intersect = new SexyVector2();
			SexyVector2 normal_to_intersect = new SexyVector2();
			SexyVector2 angularVelocity_to_intersect = new SexyVector2();
			SexyVector2 perp_to_intersect = new SexyVector2();

			// Find first intersection
			for (int i = 0; i < numObjects; ++i)
			{
				PhysShape object_i = io_Objects[i];
				
				SexyVector2 intersectPos;
				SexyVector2 normalBounce;
				SexyVector2 tangentBounce;
				SexyVector2 outAngularVel3 = new SexyVector2();

				if (object_i.GetObjType() == PhysCommon.PhysShapeType.ePhysShapeType_Line)
				{
					PhysShapeLine testObject = (PhysShapeLine) object_i;

					float lineT = t;
					bool isCollide = testObject.CheckCollision(position, velocity, mRadius, ref lineT, out intersectPos, out normalBounce, out tangentBounce, true);
					if (isCollide)
					{
						if (testObject.CollisionResponseDisabled())
						{
							mShapeContainer.HandleCollision(this, testObject, 0f);
						}
						else
						{
							t = lineT;
							position_to_intersect = intersectPos;
							normal_to_intersect = normalBounce;
							perp_to_intersect = tangentBounce;
							angularVelocity_to_intersect = new SexyVector2(0, 0);
							collidedObject = testObject;
						}
					}
				}
				else if (object_i.GetObjType() == PhysCommon.PhysShapeType.ePhysShapeType_Poly)
				{
					PhysShapePoly testObject = (PhysShapePoly) object_i;
					
					bool isCollide = testObject.CheckCollision(position, velocity, mRadius, ref t, out intersectPos, out normalBounce, out tangentBounce, ref outAngularVel3);
					if (isCollide)
					{
						position_to_intersect = intersectPos;
						normal_to_intersect = normalBounce;
						perp_to_intersect = tangentBounce;
						angularVelocity_to_intersect = outAngularVel3;
						collidedObject = testObject;
					}
				}
				else if (object_i.GetObjType() == PhysCommon.PhysShapeType.ePhysShapeType_Circle)
				{
					PhysShapeCircle testObject = (PhysShapeCircle) object_i;
					
					bool isCollide = testObject.CheckCollision(position, velocity, mRadius, ref t, out intersectPos);
					if (isCollide)
					{
						position_to_intersect = intersectPos;
						collidedObject = testObject;
					}
				}
			}

			if (collidedObject == null)
			{
				Translate(mvx * remainingTime, mvy * remainingTime);
				break;
			}
			
			result = true;

			if (it == 0 && !didSetFirstCollide)
			{
				didSetFirstCollide = true;
				o_FirstCollidePos = position_to_intersect;
			}

			if (o_UserData != null)
			{
				if (lastObjectCollidedWith != collidedObject)
				{
					o_UserData.Add(collidedObject.GetUserData() as MonoBehaviour);
					lastObjectCollidedWith = collidedObject;
				}
			}

			if (collidedObject.GetObjType() == PhysCommon.PhysShapeType.ePhysShapeType_Circle && !collidedObject.CanMove())
			{
				SetPos(position_to_intersect.x, position_to_intersect.y);

				// Intersecting peg ball
				DoBallPegCollision((PhysShapeCircle) collidedObject);
			}
			else if (collidedObject.GetObjType() != PhysCommon.PhysShapeType.ePhysShapeType_Circle)
			{
				// Collided in the middle of this given frame
				DoLineCollision(ref velocity, collidedObject, normal_to_intersect, position_to_intersect, perp_to_intersect, ref angularVelocity_to_intersect, t);
			}

			t = remainingTime - t;
			remainingTime = t;
		}

		if (mIsSliding)
		{
			mvx *= 1 - mSlideDrag * inDt;
			mvy *= 1 - mSlideDrag * inDt;
		}
		
		return result;
	}

	public override void DoNonCollideUpdate(float inDt)
	{
		Translate(inDt * mvx, inDt * mvy);
	}

	public float GetRadius()
    {
		return mRadius;
	}

	public void SetRadius(float in_Radius)
    {
		mRadius = in_Radius;
		SyncBounds();
	}
	
	public void DisableCollisionResponse(bool iDisable = true)
	{
		mCollisionResponseDisabled = iDisable;
	}
	
	public bool IsCollisionResponseDisabled()
	{
		return mCollisionResponseDisabled;
	}

	/// <summary>
	/// Determines whether this instance is sliding.
	/// </summary>
	/// <returns>
	/// True if this instance is sliding.
	/// </returns>
	public bool IsSliding()
    {
		return mIsSliding;
	}

	public SexyVector2 GetCollideNormal()
	{
		return mCollideNormal;
	}
	
	public void SetCollisionForceStrategy(IPhysCollisionForceStrategy strategy)
	{
		mCollisionForceStrategy = strategy;
	}

	protected void DoBallBallCollision(PhysShapeCircle io_Ball)
	{
		SexyVector2 normalBounce = new SexyVector2(io_Ball.mx - mx, io_Ball.my - my);

		normalBounce = normalBounce.Normalize();

		SexyVector2 v0 = new SexyVector2(mvx, mvy);
		SexyVector2 v1 = new SexyVector2(io_Ball.mvx, io_Ball.mvy);
		
		float m0 = mMass;
		float m1 = io_Ball.GetMass();
		
		float mag = System.Math.Max(0, normalBounce.Dot(v0 - v1) * 0.95f * 2);
		float d0 = m0 * mag / (m0 + m1);
		float d1 = -d0 * m1 / m0;
		
		SexyVector2 vn0 = v0 + normalBounce * d1;
		SexyVector2 vn1 = v1 + normalBounce * d0;
		
		float mRadius0 = mRadius;
		float mRadius1 = io_Ball.mRadius;

		io_Ball.mvx = vn1.x;
		io_Ball.mvy = vn1.y;
		mvx = vn0.x;
		mvy = vn0.y;
		
		//get the distance between the two
		float dx = mx - io_Ball.mx;
		float dy = my - io_Ball.my;
		
		float adjustedDist = dx * dx + dy * dy;
		float realDistant = Mathf.Sqrt(adjustedDist);
		float missing = ((mRadius0 + mRadius1) - realDistant) * 0.5f;
		if (missing > 0 && mag > 0)
		{
			// Move the ball out of the way of such that it doesn't intersect next frame
			SexyVector2 delta = normalBounce * missing / 2f;
			io_Ball.Translate(delta.x, delta.y);
			Translate(-delta.x, -delta.y);
		}
		
		mShapeContainer.HandleCollision(this, io_Ball, mag);
	}

	protected void DoBallPegCollision(PhysShapeCircle io_Peg)
	{
		SexyVector2 normalBounce = new SexyVector2(io_Peg.mx - mx, io_Peg.my - my).Normalize();
		
		mCollideNormal = -normalBounce;
		
		// debug code
		SexyVector2 v0 = new SexyVector2(mvx, mvy);
		SexyVector2 v1 = new SexyVector2(io_Peg.mvx, io_Peg.mvy);
		
		// draw the normal bounce
		Debug.DrawLine(io_Peg.GetPos().ToUnityVec(), (io_Peg.GetPos() + mCollideNormal).ToUnityVec(), Color.red);
		
		// draw current velocity in green
		Debug.DrawRay(GetPos().ToUnityVec(), v0.ToUnityVec(), Color.green);
		// draw the normal towards the peg in green
		Debug.DrawRay(GetPos().ToUnityVec(), normalBounce.ToUnityVec(), Color.green);
		
		float restitution = mRestitution * io_Peg.GetRestitution();
		float rolly = mRolly * io_Peg.GetRolly();
		float f = normalBounce.Dot(v0 - v1);
		float speedDiff = UnityEngine.Mathf.Abs(f) * restitution;
		if (speedDiff > rolly)
		{
			speedDiff *= 2;
		}
		else
		{	
			mIsSliding = true;
		}
		
		// if the peg is being destroyed, we only report the collision
		if(mCollisionResponseDisabled && io_Peg.GetIsDestructible())
		{
			mShapeContainer.HandleCollision(this, io_Peg, speedDiff);
			// We just get out because we don't want the collision to take effect..
			// Also, collision response should be disabled for non-collidable objects
			return;
		}	
				
		float distance = PhysCommon.square(mx - io_Peg.mx) + PhysCommon.square(my - io_Peg.my);
		float mRadius0 = mRadius;
		float mRadius1 = io_Peg.mRadius;
		float sqrtDistance = Mathf.Sqrt(distance);
		
		// Generally the normal * the distance to compute how far this object needs to move to avoid interpenetration
		float missing = (mRadius0 + mRadius1) - sqrtDistance;
		SexyVector2 delta = normalBounce * missing;
		
		Translate(-delta.x, -delta.y);

		if (f < 0)
		{
			// disregard if ball going away from peg.
			return;
		}
		
		// Just store the result of this collision in the collision strategy object
		// (often times this may be trivial so we can save the heap allocation, it's better to reuse a static immutable ref)
        io_Peg.mCollisionForceStrategy.ApplyForce(this, io_Peg, speedDiff, normalBounce);

		// Maybe someone wants me to make sure that I stop..
		if (io_Peg.mBallStopReset)
		{
			mStopTime = 0;
		}
		
		mShapeContainer.HandleCollision(this, io_Peg, speedDiff);
	}

	protected void DoBallCollision(PhysShapeCircle io_Ball)
	{
		if (CanMove())
		{
			if (!io_Ball.CanMove())
			{
				DoBallPegCollision(io_Ball);
			}
			else
			{
				DoBallBallCollision(io_Ball);
			}
		}
		else if (io_Ball.CanMove())
		{
			io_Ball.DoBallPegCollision(this);
		}
		
		return;
	}
	
	public void DebugDraw()
	{
		SexyVector2 center = GetPos();
		float rad = GetRadius();
		
		PDebug.DrawLine((center - new SexyVector2(rad, 0)).ToUnityVec(), (center + new SexyVector2(rad, 0)).ToUnityVec());
	}

	/// <summary>
	/// does the bouncing off of a shape
	/// </summary>
	/// <param name='io_dir'>
	/// The direction that we are travelling in... (velocity essentiaally)
	/// </param>
	/// <param name='io_CollideObj'>
	/// What shape we are colliding with
	/// </param>
	/// <param name='io_Normal'>
	/// the normal, an arrow that is 90 degrees coming off the collided object, in which the 
	/// bounce hits, like a top down view
	/// | 
	/// | Bounce Normal (and example of a peg, circle, the top part of a circle
	/// . 
	/// 
	/// </param>
	/// <param name='io_Intersect'>
	/// the position in which the collision intersects at
	/// </param>
	protected void DoLineCollision(ref SexyVector2 io_dir, PhysShape io_CollideObj, SexyVector2 io_Normal, SexyVector2 io_Intersect, SexyVector2 io_Velocity, ref SexyVector2 io_AngularVel, float dt)
	{
		mCollideNormal = io_Normal;
		
		if(mCollisionResponseDisabled && io_CollideObj.GetIsDestructible())
		{
			mShapeContainer.HandleCollision(this, io_CollideObj, 0);
			return;
		}
		
		SexyVector2 posAdjust = new SexyVector2(io_Intersect.x - mx, io_Intersect.y - my);

		// Fix rounding errors
		float posDiff = posAdjust.MagnitudeSquared();
		if (posDiff != 0)
		{
			float posDiffSq = Mathf.Sqrt(posDiff);
			
			SexyVector2 posAdjustNormalized = posAdjust / posDiffSq;

			// ... any shape distance is bounded by PHYS_MAX_VELOCITY...
			posDiffSq = Mathf.Min(posDiffSq, PhysCommon.PHYS_MAX_VELOCITY);

			SexyVector2 posAdjustMag = posAdjustNormalized * posDiffSq;
			
			SetPos(mx + posAdjustMag.x, my + posAdjustMag.y);
		}

		// Make sure we aren't already moving away from the line
		float finalDot = -(io_dir - io_Velocity - io_AngularVel).Dot(io_Normal);
		if (finalDot < 0)
		{
			return;
		}

		float restitution = mRestitution * io_CollideObj.GetRestitution();
		float rolly = mRolly * io_CollideObj.GetRolly();
		
		// Going straight
		if (!mWasSliding && Mathf.Abs(io_Normal.x) > 0.99f)
		{
			// This ensures that straight balls that are only shy from a perfect entry from the ball hole
			// have a chance to slide in
			finalDot *= 5.0f;
		}
		
		if (finalDot > rolly)
		{
			// Ball Bounces off shape
			float velocity = io_dir.Dot(io_Normal) * 2f * restitution;

			float mmass = mMass;
			float omass = io_CollideObj.GetMass();
			float d0 = mmass * velocity / (mmass + omass);
			float d1 = -d0 * omass / mmass;

			io_dir = io_dir + io_Normal * d1;

			SexyVector2 diff = (io_Velocity + io_AngularVel) * (1 + restitution) * dt;
			
			// Work out which way it was layered in. We should never translate toward the layer,
			// as that can create interpenetration (which makes us sad)
			if (diff.Dot(io_Normal) > 0)
			{
				Translate(diff.x, diff.y);
			}
			
			io_dir = io_dir + diff;
			mvx = io_dir.x;
			mvy = io_dir.y;
		}
		else
		{
			// Ball slides along shape
			SexyVector2 newDir = io_dir - io_Normal * io_Normal.Dot(io_dir);

			float angularVelMagnitude = io_AngularVel.Dot(io_Normal);
			if(angularVelMagnitude > 0 ){
				io_AngularVel = io_Normal * io_AngularVel.Dot(io_Normal);
			} else {
				io_AngularVel = new SexyVector2(0, 0);
			}

			mvx = newDir.x + io_Velocity.x + io_AngularVel.x;
			mvy = newDir.y + io_Velocity.y + io_AngularVel.y;

			//sliding for balls collision response..
			mIsSliding = true;
		}

		if (io_CollideObj.GetBallStopReset())
		{
			mStopTime = 0;
		}
		
		mShapeContainer.HandleCollision(this, io_CollideObj, finalDot);
	}

    // makes sure that the x and y "mx" and "my" of the ball mactchesthe xpos and ypos.
	protected void SyncBounds()
	{
        mLeft = mx - mRadius;
        mRight = mx + mRadius;
        mTop = my - mRadius;
        mBottom = my + mRadius;
	}
} // PhysShapeCircle
