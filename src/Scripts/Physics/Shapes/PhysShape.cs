/*
 * Holds the state and helpers every physics shape shares: an axis-aligned bounding box (mLeft,
 * mTop, mRight, mBottom) from which the default position and center are derived, plain and impulse
 * velocity, material values (restitution, rolly, mass), flags, an opaque user-data reference, and
 * the physics frame of the last collision with each other shape. Every constructed shape takes the
 * next value of a shared static counter as its sort ID, and that ID keys the collision record.
 * Moving a shape goes through Translate, so SetPos shifts the box by its offset from the current
 * midpoint.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PhysShape
{
	internal bool mUseInfluences;
	internal float mvx;
	internal float mvy;
	internal SexyVector2 mLastVelocity;
	internal float mImpulsevx;
	internal float mImpulsevy;
	internal bool mCollidable;
	internal bool mMoving;
	internal bool mActive;
	internal float mRestitution;
	internal float mRolly;
	internal float mMass;
	internal string mId;
	internal int mSubId;
	internal object mUserdata;
	internal bool mIsDestructible;
	internal bool mIsSensor;
	internal PhysShapeContainer mShapeContainer;
	internal bool mBallStopReset;
	internal PhysCommon.PhysShapeType mObjType;
	internal int mSortId;

    internal float mLeft;
    internal float mTop;
    internal float mRight;
    internal float mBottom;

	/// <summary>
	/// Shared by all shape types and bumped once per construction, so the first shape gets sort ID
	/// 1, the second 2, and so on.
	/// </summary>
	protected static int mCurSortId = 0;
	
	/// <summary>
	/// Keyed by the other shape's sort ID; the value is the physics frame passed to the latest
	/// RegisterCollisionWith for that shape.
	/// </summary>
	private Dictionary<int, int> _objectIDLastCollidedWithAtFrame = new Dictionary<int, int>();
	
	public abstract void DoNonCollideUpdate(float inDt);
	
	// Constructor
	// enumerated map doubling as sorting ID
	protected PhysShape(PhysShapeContainer in_container, bool in_resolvable)
	{
		mShapeContainer = in_container;
		// COUNT names no concrete type; subclasses such as the circle set their own type after
		// this base constructor runs.
		mObjType = PhysCommon.PhysShapeType.ePhysShapeType_COUNT;
		mCollidable = true;
		mActive = false;
		mBallStopReset = false;
		mUseInfluences = in_resolvable;
		mSubId = 0;
		mIsSensor = false;
		mvx = mvy = 0;
		mLastVelocity = new SexyVector2(0.0f,0.0f);
		mImpulsevx = ( mImpulsevy = 0.0f);
		mUserdata = null;
		mIsDestructible = false;

		// consider parent's enum 
		mSortId = mCurSortId = mCurSortId + 1;

		// InitDefaults runs after the sort ID is assigned and sets mId, restitution, rolly and
		// mass; subclass constructor bodies run later, so they can still change these values.
		InitDefaults();
	}

	// Other base methods
	
	// overwrite for round bodies.
    public virtual float GetXPos()
    {
        // The default position is the box midpoint, e.g. left 2 and right 8 give an x of 5.
        return (mLeft + mRight) / 2;
    }

	public virtual float GetYPos()
	{
        return (mTop + mBottom) / 2;
    }

	public virtual SexyVector2 GetPos()
	{
        return new SexyVector2(GetXPos(), GetYPos());
    }

	public virtual void SetRotation(float in_Rad)
	{
		
	}

	public virtual float GetRotation()
	{
        return 0.0f;
	} // GetRotation

	// used for grow in and out animations
	public virtual void SetActiveWithGrowAnim(bool in_active)
	{
		SetActive(in_active);
	}

	public virtual bool IsCollidableWith(PhysShape io_Obj)
	{
		// The base version checks only the other shape's flag and ignores this shape's own
		// mCollidable.
		return io_Obj.mCollidable;
	}

	public bool CheckRectCollision(PhysShape io_p)
    {
        // Touching edges count as overlap, e.g. x spans [0,10] and [10,20] collide; both axes must
        // overlap, with top taken as the smaller y.
        return mLeft <= io_p.mRight
            && mRight >= io_p.mLeft
            && mTop <= io_p.mBottom
            && mBottom >= io_p.mTop;
    }

	public bool CheckRectCollision(float in_left, float in_top, float in_right, float in_bottom)
	{
        return mLeft <= in_right
            && mRight >= in_left
            && mTop <= in_bottom
            && mBottom >= in_top;
	}

	public bool CanMove()
	{
		// Returns the in_resolvable value given to the constructor.
		return mUseInfluences;
	}
	public void SetCollidable(bool b = true)
	{
		mCollidable = (b);
	}
	
	public bool IsCollidable() 
	{ 
		return mCollidable;
	}
	
	public bool IsMoving()
	{ 
		return mMoving;
	}
	
	public PhysCommon.PhysShapeType GetObjType() 
	{ 
		return mObjType;
	}
	
	public float GetRestitution() 
	{ 
		return mRestitution;
	}
	
	public void SetRestitution(float in_val) 
	{ 
		mRestitution = in_val;
	}
	
	public float GetRolly()
	{ 
		return mRolly;
	}
	
	public void SetRolly(float in_val) 
	{ 
		mRolly = in_val;
	}
	
	public float GetMass()
	{ 
		return mMass;
	}
	
	public void SetMass(float in_val) 
	{ 
		mMass = in_val;
	}
	
	public bool GetActive()
	{ 
		return mActive;
	}
	
	public void SetActive(bool in_val) 
	{ 
		mActive = in_val;
	}
	
	public object GetUserData()
	{ 
		return mUserdata;
	}
	
	public void SetUserData(object io_val) 
	{ 	
		mUserdata = io_val;
	}
	
	public void SetIsDestructible(bool in_val)
	{ 
		mIsDestructible = in_val;
	}
	
	public bool GetIsDestructible()
	{
		return mIsDestructible;
	}
	public void SetShapeContainer(PhysShapeContainer in_shape) 
	{ 
		mShapeContainer = in_shape;
	}
	
	public PhysShapeContainer GetShapeContainer()
	{
		return mShapeContainer;
	}
			
	public int GetSortID() 
	{ 
		return mSortId;
	}
	
	public bool GetBallStopReset()
	{ 
		return mBallStopReset;
	}

	// Accessors
	// IsResolvable from Old c++ code is the same as CanMove!

	// Will properly work for round shapes, but who knows for other shapes
	public float GetLeft()
    {
        return mLeft;
    }

	public float GetRight()
    {
        return mRight;
    }

	public float GetTop()
    {
        return mTop;
    }

	public float GetBottom()
    {
        return mBottom;
    }

	public SexyVector2 GetVelocity()
	{
		return new SexyVector2(mvx, mvy);
	}

	public SexyVector2 GetLastVelocity()
	{ 
		return mLastVelocity;
	}

	private int GetVersion()
	{
		// The version of the shape; bumped up every time we make a change and need to know we loaded an older / newer object
        return 256; // 1.00 (version is stored mulitpled by 256!)
	}

	public void InitDefaults()
	{ 
		mId = string.Empty;
		mRestitution = 1;		// how some they bounce off other shapes?
		mRolly = 1;
		mMass = 1e12f;		// most things are huge!
	}

	// All Set Bounds!

	public void AdjustRect(float in_left, float in_top, float in_right, float in_bottom)
	{
        // Each edge is offset on its own, so the box can grow or shrink as well as move.
        mLeft += in_left;
        mTop += in_top;
        mRight += in_right;
        mBottom += in_bottom;
	}
	
	public virtual SexyVector2 GetCenter()
	{
        return new SexyVector2((mLeft + mRight) / 2, (mTop + mBottom) / 2);
    }

	public virtual void SetPos(float iX, float iY)
	{
        // Uses the offset from the current midpoint, e.g. a box centered at (5,5) moved to (7,5)
        // gets dx 2 and dy 0, then goes through Translate, which subclasses can override.
        float dx = iX - GetXPos();
        float dy = iY - GetYPos();
        Translate(dx, dy);
    }

	public virtual void SetPos(SexyVector2 iPos)
	{
        SetPos(iPos.x,iPos.y);
	}

	public virtual void Translate(float in_dx, float in_dy)
	{
        mLeft += in_dx;
        mRight += in_dx;
        mTop += in_dy;
        mBottom += in_dy;
	}

	public virtual void Update(float in_dt)
	{
	}

	public virtual void SetVelocity(float in_vx, float in_vy)
	{
		mvx = in_vx;
		mvy = in_vy;
	}
	
	public virtual void SetVelocity(SexyVector2 iVel)
	{
        SetVelocity(iVel.x, iVel.y);
    }

	public virtual void ModVelocity(float in_dt, float in_vx, float in_vy)
	{
        // Adds the given velocity scaled by in_dt; the manager's ApplyForce passes the fixed step
        // times its multiplier, so the change grows with the step length.
        mvx += in_dt * in_vx;
        mvy += in_dt * in_vy;
	}

	public virtual void SetVelocityImpulse(float in_vx, float in_vy)
	{
		mImpulsevx = in_vx;
		mImpulsevy = in_vy;
	}

	public void ClearVelocity()
	{
		// Zeroes both the plain and impulse velocity; mLastVelocity keeps its value.
		mvx = (mvy = (mImpulsevx = (mImpulsevy = 0.0f)));
	}

	/// <summary>
	/// Gets the physics frame in which this shape last collided with another one.
	/// </summary>
	/// <returns>
	/// The physics frame of the last collision, or -1 if they never collided.
	/// </returns>
	public int GetPhysicsFrameLastCollidedWith(PhysShape shape)
	{
		// A shape never registered returns -1, so callers can tell that case apart from any frame
		// number that is not negative.
		int iD = shape.GetSortID();
		if (_objectIDLastCollidedWithAtFrame.ContainsKey(iD))
		{
			return _objectIDLastCollidedWithAtFrame[iD];
		}
		return -1;
	}
	
	public void RegisterCollisionWith(PhysShape shape, int physicsFrame)
	{
		// Overwrites any earlier frame for the same shape, keeping only the latest one.
		_objectIDLastCollidedWithAtFrame[shape.GetSortID()] = physicsFrame;
	}

} // PhysShape
