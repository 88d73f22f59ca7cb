/*
 * Handles the visual state of one grid block. It remembers the block's sprite so that a temporary
 * colour swap can be undone, and it can play a grayscale animation. It also runs a delayed break
 * effect that shrinks the block, spawns a pooled explosion, hides the block and restores its
 * scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Block : MonoBehaviour
{
    [SerializeField] Animation m_animGrayScale;

    /// <summary>
    /// The sprite that ResetColor restores, captured in Start and captured again by UpdateSprite
    /// after the base sprite changes.
    /// </summary>
    Sprite own_sprite;
    
    void Start()
    {
        own_sprite = GetComponent<SpriteRenderer>().sprite;
    }

    void Update()
    {
        
    }

    public void ChangeColorSprite(Sprite color)
    {
        GetComponent<SpriteRenderer>().sprite = color;
    }

    public void ResetColor()
    {
        GetComponent<SpriteRenderer>().sprite = own_sprite;
    }

    public void DestroyBlock(float delay)
    {
        // The object is activated first because Unity cannot start a coroutine on an inactive
        // object.
        gameObject.SetActive(true);
        StopCoroutine("WaitForDestroy");
        StartCoroutine("WaitForDestroy", delay);
    }

    IEnumerator WaitForDestroy(float delay)
    {
        yield return new WaitForSeconds(delay);
        LeanTween.scale(this.gameObject, Vector3.zero, 0.2f).setOnComplete(() => {
            // Uses the pool second from the end of lstPool, for example index 3 when there are
            // five pools.
            int indexExplosionFx = PoolManager.Instance.lstPool.Count - 2;
            var explosionFx = PoolManager.Instance.lstPool[indexExplosionFx].SpawnPoolObject();
            explosionFx.transform.position = this.transform.position;

            // Hiding the block also triggers OnDisable, which hides the grayscale animation. The
            // tween back to scale 1 readies the block for reuse, and the explosion returns to its
            // pool when that tween finishes about 0.2 s later.
            gameObject.SetActive(false);
            LeanTween.scale(this.gameObject, new Vector3(1,1,1), 0.2f).setOnComplete(() => {
                PoolManager.Instance.lstPool[indexExplosionFx].DespawnPoolObject(explosionFx);
            });
        });
    }

    public void GrayScaleBlock()
    {
        m_animGrayScale.gameObject.SetActive(true);
        m_animGrayScale.Play();
    }

    void OnDisable()
    {
        if (m_animGrayScale != null)
            m_animGrayScale.gameObject.SetActive(false);
    }

    public void UpdateSprite()
    {
        own_sprite = GetComponent<SpriteRenderer>().sprite;
    }
}
