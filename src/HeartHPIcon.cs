/*
 * Animates one heart in a health bar: black when empty, white when full, drawn with a red or blue
 * sprite. SetHP reacts only to a real change, then plays LoseHP's squash, shake and blink or
 * GainHP's stretch and settle.
 */
using UnityEngine;
using UnityEngine.UI;
using Renrovio.CoolerTween;
using static Renrovio.CoolerTween.TweenXtensions;
using static Renrovio.CoolUtils.DelayUtils;

public class HeartHPIcon : MonoBehaviour
{
    [Header("Externals")]
    public Image heartImage;

    public Sprite blinkSprite;
    public Sprite blueHeartSprite;
    public Sprite redHeartSprite;

    public bool editState;

    public bool isBlueHeart;
    public bool isFull;

    public void Initialize(bool startFull, bool isBlue = false)
    {
        isFull = startFull;
        isBlueHeart = isBlue;

        if (!isFull)
            heartImage.color = Color.black;
        else
            heartImage.color = Color.white;
        if (isBlueHeart)
            heartImage.sprite = blueHeartSprite;
        else
            heartImage.sprite = redHeartSprite;
    }

    /// <summary>
    /// Swaps between the blink sprite and the heart's own color sprite.
    /// </summary>
    private void ToggleBlinkSprite()
    {
        if (heartImage.sprite == blinkSprite)
            heartImage.sprite = isBlueHeart ? blueHeartSprite : redHeartSprite;
        else
            heartImage.sprite = blinkSprite;
    }

    public void SetHP(bool isFull)
    {
        // A call with the current state is ignored, so the animation does not replay.
        if (isFull == this.isFull)
            return;
        if (isFull)
            GainHP();
        else
            LoseHP();
    }

    public void LoseHP()
    {
        isFull = false;
        TweenXtensions.ScaleTo(this, new Vector3(0.6f, 1.4f, 1), 0.3f, Style.InBack);
        TweenXtensions.RotateLocalZBy(this, -50f, 0.05f, Style.InExpo);
        this.Wait(0.05f, () => TweenXtensions.RotateLocalZBy(this, 50f, 0.3f, Style.InExpo));
        // Six toggles is an even count, so the sprite ends where it started. At 0.3 s the heart
        // turns black and scales back to normal.
        this.For(6, ToggleBlinkSprite, 0.05f);
        this.Wait(0.3f, () =>
        {
            heartImage.color = Color.black;
            TweenXtensions.ScaleTo(this, Vector3.one, 0.1f, Style.InExpo);
        });
    }
    public void GainHP()
    {
        isFull = true;
        heartImage.color = Color.white;
        TweenXtensions.ScaleTo(this, new Vector3(1.2f, 0.8f, 1), 0.3f, Style.InBack);
        // Scales back to normal size once the 0.3 s stretch has finished.
        this.Wait(0.3f, () => TweenXtensions.ScaleTo(this, Vector3.one, 0.1f, Style.InExpo));
    }
}
