// The ball's physics (area-physics J1, J2, J4): PhysLibManager's world moving a ball under gravity against a peg, a
// brick and a line; the game's Ball and LinePhysics components give the world their shapes, as at a shot's start.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PhysicsTests
{
    const float Dt = 0.02f;
    const float BallRadius = 0.2f;

    // The board's Managers object as far as the physics reaches (PhysLibManager, the sound and serialization managers,
    // the registry's bucket, not yet awake), a ball as the Host's ball prefab, and a world set up as Shooter does.
    static PhysWorld BallWorld(out Ball ball, params float[][] walls)
    {
        GameObject managers = new GameObject("Managers");
        managers.AddComponent<SerializationManager>();
        managers.AddComponent<SoundManager>();
        PhysLibManager physics = managers.AddComponent<PhysLibManager>();
        physics.gravityStrength = 10f;
        GameObject bucket = new GameObject("Bucket");
        bucket.SetActive(false);
        managers.AddComponent<ObjectRegistry>().bucket = bucket.AddComponent<Bucket>();
        managers.AddComponent<Managers>();

        GameObject go = new GameObject("Ball");
        go.AddComponent<SphereCollider>().radius = BallRadius;
        ball = go.AddComponent<Ball>();
        ball.restitution = 0.8f;
        foreach (float[] w in walls)
        {
            GameObject wall = new GameObject("Wall");
            wall.SetActive(false);
            new GameObject("p0").transform.parent = wall.transform;
            new GameObject("p1").transform.parent = wall.transform;
            wall.transform.Find("p0").position = new Vector3(w[0], w[1], 0f);
            wall.transform.Find("p1").position = new Vector3(w[2], w[3], 0f);
            wall.AddComponent<LinePhysics>().restitution = 1f;
            wall.SetActive(true);
        }
        physics.SetupWorld(true);
        return physics.GetWorld();
    }

    // Drops the ball from (x, 2) and steps the world until it reports a collision; returns the velocity before.
    static SexyVector2 DropOnto(PhysWorld world, PhysShape ball, float x)
    {
        ball.SetPos(x, 2f);
        ball.SetVelocity(0f, 0f);
        SexyVector2 before;
        int steps = 0;
        do
        {
            before = ball.GetVelocity();
            world.UpdateWorld(Dt);
        } while (world.GetCollisionInfoList().Count == 0 && ++steps < 200);
        Assert.NotEmpty(world.GetCollisionInfoList());
        return before;
    }

    [Fact]
    public void TheBallFallsAndBouncesOffAPegABrickAndALine()
    {
        using TestWorld test = new TestWorld();
        PhysWorld world = BallWorld(out Ball ball, new[] { 5f, -1f, 7f, 1f });
        PhysShape shape = ball.GetPhysShape();
        // A peg at x=0 (as Peg.AddPegPhysics) and a brick at x=3 (as Peg.AddBrickPhysics: a closed box, outward).
        PhysShapeCircle peg = world.CreateShape_Circle(false);
        peg.SetRadius(0.25f);
        peg.SetPos(0f, 0f);
        PhysShapePoly brick = world.CreateShape_Poly(false);
        foreach (Vector2 p in new[] { new Vector2(2f, 0.1f), new Vector2(4f, 0.1f), new Vector2(4f, -0.1f), new Vector2(2f, -0.1f), new Vector2(2f, 0.1f) })
        {
            brick.AddPoint(p.x, p.y);
        }
        if (!brick.EnsureOutward(true))
        {
            brick.InitFromPoints(false);
        }

        // Straight down onto the peg and onto the brick: straight back up, slower (restitution 0.8), not inside.
        foreach ((float x, float top) in new[] { (0f, 0.25f), (3f, 0.1f) })
        {
            SexyVector2 before = DropOnto(world, shape, x);
            Assert.True(before.y < -5f, "the ball did not fall under gravity: " + before.y);
            Assert.InRange(shape.GetVelocity().y, 0.4f * -before.y, 0.8f * -before.y);
            Assert.Equal(0f, shape.GetVelocity().x, 3);
            Assert.True(shape.GetYPos() >= top + BallRadius - 0.01f, "the ball went into the shape at x=" + x);
        }

        // Straight down onto the 45-degree line at x=6: the normal part of the velocity turns, so it leaves sideways.
        SexyVector2 down = DropOnto(world, shape, 6f);
        Assert.True(shape.GetVelocity().x < 0.7f * down.y, "not deflected along the normal: " + shape.GetVelocity().x);
        Assert.True(shape.GetYPos() - (shape.GetXPos() - 6f) >= BallRadius * 1.41f - 0.01f, "the ball went through the line");
        Assert.Empty(test.Exceptions);
        Assert.Empty(test.Errors);
    }

    [Fact]
    public void AHitIsReportedToTheBallButNotWhileTheShotIsPredicted()
    {
        using TestWorld test = new TestWorld();
        PhysWorld world = BallWorld(out Ball ball, new[] { -2f, 0f, 2f, 0f });
        PhysShapeCircle shape = (PhysShapeCircle)ball.GetPhysShape();
        PhysShape floor = world.GetActiveShapes().Find(s => s.GetUserData() is LinePhysics);
        List<PhysShape> hits = new List<PhysShape>();
        ball.OnBallCollision += hits.Add;

        // The aiming guide (Shooter.SimulateOneBall): the same ball stepped alone, collecting what it touches.
        shape.SetPos(0f, 2f);
        HashSet<MonoBehaviour> touched = new HashSet<MonoBehaviour>();
        SexyVector2 at = new SexyVector2();
        world.BeginUpdateOneBall(shape);
        for (int i = 0; i < 200 && !world.UpdateOneBall(Dt, shape, ref at, touched); i++) { }
        Assert.Equal(new MonoBehaviour[] { (LinePhysics)floor.GetUserData() }, touched);
        Assert.Empty(hits);
        Assert.Empty(world.GetCollisionInfoList());

        // The shot itself: the hit reaches the ball's component and the world's collision list.
        DropOnto(world, shape, 0f);
        Assert.Equal(new[] { floor }, hits);
        Assert.Same(floor, ball.lastCollision);
        CollisionInfo info = Assert.Single(world.GetCollisionInfoList());
        Assert.Same(shape, info.mBall);
        Assert.Same(floor, info.mObj);
        Assert.Empty(test.Exceptions);
        Assert.Empty(test.Errors);
    }
}
