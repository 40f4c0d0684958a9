/*
 * Shows one card in the hand and lets the player drag it. Start copies the card's name and sprites
 * and follows later name changes. Every frame, Update works out a fan position from the index of
 * the card's parent anchor, and snaps the card there unless it is hovered, dragged or still
 * returning. The pointer handlers raise the card or lower it with DOTween. ClickOnCard starts
 * DragCard, which makes the card follow the mouse, marks it as DeckManager's held card, and tweens
 * it back to its anchor on release. The mouseOn, isDragged and isReturnPosition flags decide
 * whether Update or a tween moves the transform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class CardUI : MonoBehaviour
{
    public TextMeshProUGUI cardNameField;
    public Image cardBackground;
    public Image cardIcon;
    public float moveSpeed = 3;
    public float angleDiff = 2;
    public float heightDiff = 5;

    private GameObject anchor;
    [SerializeField] bool mouseOn;
    [SerializeField] bool isDragged = true;
    [SerializeField] public bool isReturnPosition;
    private LayoutElement layout;
    private RectTransform rTransform;
    public Card card;
    private EntityFilter entityFilter = new EntityFilter();
    private List<ParticleSystem> cardAffectionParticles = new List<ParticleSystem>();

    private SubjectCard subjectCard;


    public float rotationTargetZ;
    public float positionTargetY;

    void Start()
    {
        layout = GetComponent<LayoutElement>();

        anchor = transform.parent.gameObject;
        // isDragged is only true while DragCard runs.
        isDragged = false;

        card.UpdateTarget();
        cardNameField.text = card.cardName;
        cardBackground.sprite = card.backgroundCardSprite;
        cardIcon.sprite = card.iconCardSprite;
        if (cardIcon.sprite == null)
            cardIcon.color = Color.clear;

        // Keeps the label in step whenever the card raises nameUpdate.
        card.nameUpdate += UpdateName;

        // Only subject cards bring their own entity filter; other cards keep the default
        // EntityFilter created with the field.
        if (card as SubjectCard)
        {
            subjectCard = (SubjectCard)card;
            entityFilter = subjectCard.filter;
        }
    }

    // Update is called once per frame
    void Update()
    {
        CalculTargetVector();
        if (!mouseOn && !isDragged && !isReturnPosition)
        {
            // The offset is subtracted, so cards further from the middle sit lower.
            transform.localPosition = Vector3.up * -positionTargetY;
            transform.localRotation = Quaternion.Euler(Vector3.forward * rotationTargetZ);
        }
    }
    public void CalculTargetVector()
    {
        // The offset is centred on the middle of the row. With 5 anchors and the defaults, index 0
        // gives 0 + 0.5 - 2.5 = -2, so rotation is 2 * -2 * -1 = 4 and height is |5 * -2| = 10,
        // while index 2 gives 0 for both.
        rotationTargetZ = angleDiff * (transform.parent.GetSiblingIndex() + 0.5f - (transform.parent.parent.childCount / 2f)) * -1;
        positionTargetY = Mathf.Abs(heightDiff * (transform.parent.GetSiblingIndex() + 0.5f - (transform.parent.parent.childCount / 2f)));
    }
    public void ClickOnCard()
    {
        // Stops any hover tween so it doesn't fight the drag.
        transform.DOKill();
        StartCoroutine(DragCard());
    }

    public void PointerEnterCard()
    {
        if (isReturnPosition) return;
        mouseOn = true;
        transform.DOKill();
        // Late update with timeScale ignored, so the hover still animates while the game is paused
        // or slowed.
        transform.DOLocalMoveY(100, .5f).SetUpdate(UpdateType.Late, true);
        transform.DOLocalRotate(Vector3.zero, .5f).SetUpdate(UpdateType.Late, true);
    }
    public void PointerExitCard()
    {
        if (isReturnPosition) return;
        transform.DOKill();
        transform.DOLocalMoveY(-positionTargetY, .5f).SetUpdate(UpdateType.Late, true);
        // mouseOn is cleared only once the card is back, so Update doesn't snap it in the middle
        // of the tween.
        transform.DOLocalRotate(Vector3.forward * rotationTargetZ, .5f).SetUpdate(UpdateType.Late, true).OnComplete(() => mouseOn = false);
    }
    IEnumerator DragCard()
    {
        // Tells the combiner whether the held card is a VerbCard.
        CardCombiner.instance.ActiveWaitingCardTweenCombiners(card as VerbCard ? true : false);

        mouseOn = false;
        isDragged = true;
        // Stays true until the return tween completes, which blocks the hover handlers and
        // Update's snapping until then.
        isReturnPosition = true;
        transform.DOLocalRotate(Vector3.zero, .5f).SetUpdate(UpdateType.Late, true);

        // Keeps the point the card was grabbed at under the pointer instead of centring the card
        // on the mouse.
        Vector3 offset = transform.position - Input.mousePosition;
        DeckManager.instance.cardHeld = this;

        if (subjectCard)
        {
            // Clears the list first, so that index i below lines up with the particle just added.
            RemoveParticle();
            Entity[] entities = entityFilter.GetEntities();
            for (int i = 0; i < entities.Length; i++)
            {
                // The full particle is used when the card has no positive target limit or only one
                // entity matches; otherwise the partial one is used.
                if (subjectCard.targetAmount <= 0 || entities.Length == 1)
                    cardAffectionParticles.Add(PoolManager.Instance.SpawnCardAffectionParticlePrefab(entities[i].transform, entities[i].transform.position + Vector3.up * .1f, entities[i].stat.scale));
                else
                    cardAffectionParticles.Add(PoolManager.Instance.SpawnCardAffectionPartialParticlePrefab(entities[i].transform, entities[i].transform.position + Vector3.up * .1f, entities[i].stat.scale));


                cardAffectionParticles[i].Play();
            }
        }

        // Follows the pointer one frame at a time until the left button is released.
        while (Input.GetMouseButton(0))
        {
            transform.position = Input.mousePosition + offset;
            yield return null;
        }

        CardCombiner.instance.DisableWaitingCardTweenCombiners();
        
        RemoveParticle();

        isDragged = false;
        DeckManager.instance.cardHeld = null;
        // Return time grows with the distance in screen heights; moveSpeed scales it further.
        var duration = Vector3.Distance(transform.position, anchor.transform.position) / Screen.height;
        transform.DOKill();
        // The target is the anchor lowered by positionTargetY in world units, and isReturnPosition
        // clears when the move ends.
        transform.DOMove(anchor.transform.position - Vector3.up * positionTargetY, duration * moveSpeed).SetUpdate(UpdateType.Late, true).OnComplete(() => isReturnPosition = false);
        transform.DOLocalRotate(Vector3.forward * rotationTargetZ, duration * moveSpeed).SetUpdate(UpdateType.Late, true);
    }

    void UpdateName()
    {
        cardNameField.SetText(card.cardName);
    }

    private void OnDestroy()
    {
        // Destroying this component also removes its anchor parent and with it the card's own
        // object.
        Destroy(transform.parent.gameObject);
    }

    public void RemoveParticle()
    {
        for (int i = 0 ; i < cardAffectionParticles.Count; i++)
        {
            if (cardAffectionParticles[i] != null)
                cardAffectionParticles[i].Stop();
        }
        // Replaces the list after stopping the particles, so later drags start from an empty list.
        cardAffectionParticles = new List<ParticleSystem>();
    }
}
