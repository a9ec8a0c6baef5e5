/*
 * Pools bullet objects behind one lazily created shared instance. RequestBullet pops a stored
 * bullet and resets its age and velocity, or builds a new GameObject with a gravity-free
 * Rigidbody2D and a solid circle collider. ExpireBullet hides a bullet and moves it from the
 * active list back onto the stack. Reset destroys only stacked bullets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BulletManager
{
    private static BulletManager instance = null;
    public static BulletManager Instance
    {
        get
        {
            // The first read creates the pool, and every later read returns that same object.
            if (instance == null)
            {
                instance = new BulletManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Only ever grows, so new objects get distinct names: Bullet_0, then Bullet_1.
    /// </summary>
    private int idx;
    private Stack<Bullet> availableBullets = new Stack<Bullet>();
    public List<Bullet> activeBullets = new List<Bullet>();

    public Bullet RequestBullet()
    {
        Bullet bullet = null;
        if (availableBullets.Count > 0)
        {
            bullet = availableBullets.Pop();
            bullet.timeAlive = 0;
            // It starts at rest, so Update launches it along its new direction.
            bullet.rigidBody.velocity = Vector2.zero;
            bullet.gameObject.SetActive(true);
            activeBullets.Add(bullet);
            return bullet;
        }

        // With the stack empty, a new GameObject is built, and it starts active by default.
        bullet = new Bullet();
        bullet.gameObject = new GameObject("Bullet_" + idx++);
        activeBullets.Add(bullet);
        Rigidbody2D rb = bullet.gameObject.AddComponent<Rigidbody2D>();
        rb.gravityScale = 0;
        bullet.rigidBody = rb;
        CircleCollider2D col = bullet.gameObject.AddComponent<CircleCollider2D>();
        col.radius = 0.25f;
        col.isTrigger = false;
        return bullet;
    }

    public void ExpireBullet(Bullet b)
    {
        b.gameObject.SetActive(false);
        availableBullets.Push(b);
        activeBullets.Remove(b);

    }
    public void Reset()
    {
        // Bullets still in activeBullets are neither destroyed nor removed from that list.
        foreach (var bullet in availableBullets)
        {
            bullet.gameObject.transform.parent = null;
            Object.Destroy(bullet.gameObject);
        }
        availableBullets.Clear();
    }
}
