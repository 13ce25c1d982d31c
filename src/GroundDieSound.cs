/*
 * When an object with a Bird component first collides with this one, plays the die sound once and
 * disables the Animator. The sound goes through SoundManager when one exists, otherwise through
 * the local AudioSource. OnGameRestart re-arms the flag and re-enables the animation.
 */
using UnityEngine;

public class GroundDieSound : MonoBehaviour
{
    [Header("音效设置")]
    public AudioSource die;           // 死亡音效
    
    private Animator anim;            // 动画组件引用
    private bool hasPlayedDieSound = false; // 是否已经播放过死亡音效
    
    void Start()
    {
        anim = GetComponent<Animator>();
    }
    
    void OnCollisionEnter2D(Collision2D collision)
    {
        // 如果是鸟类碰撞地面，播放死亡音效（只播放一次）
        if (collision.gameObject.GetComponent<Bird>() != null && !hasPlayedDieSound)
        {
            // Set before playing, so later bird collisions in the same round do nothing.
            hasPlayedDieSound = true;
            PlayDieSound();
            StopGroundAnimation();
        }
    }
    
    private void PlayDieSound()
    {
        // 使用SoundManager播放音效，如果没有则直接播放AudioSource
        if (SoundManager.instance != null)
        {
            // SoundManager's version still stays silent when muted or when its die source has no
            // clip.
            SoundManager.instance.PlayDie();
        }
        else if (die != null)
        {
            die.Play();
        }
    }
    
    private void StopGroundAnimation()
    {
        // 停止地面动画
        if (anim != null)
        {
            anim.enabled = false;
        }
    }
    
    // 游戏重新开始时重置状态
    private void OnGameRestart()
    {
        hasPlayedDieSound = false;
        if (anim != null)
        {
            // Restarts the animation that StopGroundAnimation disabled on death.
            anim.enabled = true;
        }
    }
}
