/*
 * Plays card moves as tweens in three phases called by the card-game layer. BeginAnimation records
 * every card's current world transform as its first entry. ContinueAnimation adds a target entry
 * for each card moved by a MOVE op, with a start delay taken from a running timer. EndAnimation
 * turns each card's entry list into one chained tween and calls the completion delegate once the
 * last chain ends. Between BeginAnimationSet and EndAnimationSet the recorded transforms and the
 * timer carry across several actions, so their moves play one after another. The class also holds
 * the shuffle flag, the win animator and one-shot hooks that add a delay or a callback to the next
 * animation.
 */
using Torrarex.GameEngine;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Tween;
using Torrarex.CardUI;
using Torrarex.CardLogic;
using System;
using System.Collections.Generic;

namespace Torrarex.Solitaire.FreeCell
{
    public class FreeCellCardAnimator : ICardAnimator
    {
        public SupplyView SupplyView { get; private set; }
        /// <summary>
        /// One step of a card's path: a world-space transform to reach, a flip target, the delay
        /// before the step, and its duration in seconds (Speed is passed as the tween duration).
        /// </summary>
        private struct AnimationEntry
        {
            public Vector3 WorldPos;
            public Quaternion WorldRot;
            public Vector3 WorldScale;
            /// <summary>
            /// Target for the flip tween: 1 when the destination pile shows cards face up, 0
            /// otherwise.
            /// </summary>
            public float CardFlip;
            public float Wait;
            public float Speed;

            /// <summary>
            /// Layer held while the card waits for its move and released after the move;
            /// ForceLayerOnMove replaces it when the wait ends. Both are set only during a deal.
            /// </summary>
            public int? ForceLayer;
            public int? ForceLayerOnMove;

            public AnimationEntry(Vector3 pos, Quaternion rot, Vector3 scale, float cardFlip, float wait, float speed)
            {
                WorldPos = pos;
                WorldRot = rot;
                WorldScale = scale;
                CardFlip = cardFlip;
                Wait = wait;
                Speed = speed;
                ForceLayer = null;
                ForceLayerOnMove = null;
            }
        }

        private const float ROTATION_ANGLE = (float)Math.PI;
        /// <summary>
        /// Default move duration, gap after each op and gap between the cards of one op, in
        /// seconds; ContinueAnimation scales them case by case.
        /// </summary>
        private const float ANIMATION_LENGTH = 0.30f;
        private const float ANIMATION_DELAY = 0.2f;
        private const float CARD_DELAY = 0.05f;

        /// <summary>
        /// Shorter timings used for draws from a pile typed Stock, and partly when game rules are
        /// not enforced.
        /// </summary>
        private const float ANIM_LENGTH_DRAW = 0.20f;
        private const float CARD_DELAY_DRAW = 0.10f;

        /// <summary>
        /// Running start time, in seconds, for the next queued step; each card and each op push it
        /// forward, so later moves start after earlier ones.
        /// </summary>
        private float AnimationDelayTimer;

        /// <summary>
        /// Per-node step lists: the first entry is the transform recorded by BeginAnimation, and
        /// any later entries are targets added by ContinueAnimation.
        /// </summary>
        private Dictionary<SceneNode, List<AnimationEntry>> AnimationList;
        private Dictionary<SceneNode, Tween> TweenCache;

        /// <summary>
        /// While true, BeginAnimation keeps the existing records and the timer, so several actions
        /// share one timeline.
        /// </summary>
        private bool IsInAnimationSet;

        /// <summary>
        /// Set once an op moves more than 13 cards, and left on until the next reset, so later
        /// moves in the same set also get deal layering.
        /// </summary>
        private bool IsDeal;
        private int DealCardNum;

        private bool IsUndoing;

        /// <summary>
        /// Action reported to the completion delegate; each BeginAnimation call overwrites it.
        /// </summary>
        private CardAction AnimatingAction;

        private bool IsShuffling;

        /// <summary>
        /// Guards the shared finish counter and the completion call.
        /// </summary>
        private readonly object AnimationLock = new object();

        /// <summary>
        /// One-shot extra delay and callback, set by DelayNextAnimation and OnNextAnimationStart
        /// and used up by the next animation that applies them.
        /// </summary>
        private float NextAnimationDelay;
        private Action nextAnimationAction;

        public FreeCellCardAnimator(SupplyView supplyView)
        {
            SupplyView = supplyView;
            AnimationList = new Dictionary<SceneNode, List<AnimationEntry>>();
            TweenCache = new Dictionary<SceneNode, Tween>();
            WinAnimator = null;
        }

        /// <summary>
        /// Starts a timeline that several actions add to; clears the records, the timer and the
        /// deal state.
        /// </summary>
        public void BeginAnimationSet(int numActionsToExpect)
        {
            IsInAnimationSet = true;
            AnimationDelayTimer = 0;

            AnimationList.Clear();
            DealCardNum = 0;
            IsDeal = false;
        }
        public void EndAnimationSet()
        {
            IsInAnimationSet = false;
        }

        /// <summary>
        /// Outside a set this resets the same state as BeginAnimationSet, so each action starts
        /// from time zero. It then records each card's current world transform with speed zero, and
        /// EndAnimation places the card there before tweening.
        /// </summary>
        public void BeginAnimation(CardAction action, bool isUndoing)
        {
            if (!IsInAnimationSet)
            {
                AnimationDelayTimer = 0;

                AnimationList.Clear();
                DealCardNum = 0;
                IsDeal = false;
            }

            AnimatingAction = action;
            IsUndoing = isUndoing;

            foreach (Card card in SupplyView.CardSupply.GetCardList())
            {
                CardView view = SupplyView.GetCardView(card);

                // A card already recorded earlier in the set keeps its first entry, so its tween
                // starts from where it was when the set began.
                if (!AnimationList.ContainsKey(view))
                {
                    AnimationEntry entry = new AnimationEntry();
                    entry.Wait = AnimationDelayTimer;
                    entry.Speed = 0;
                    view.SceneTransform.Decompose(out entry.WorldScale, out entry.WorldRot, out entry.WorldPos);

                    AnimationList.Add(view, new List<AnimationEntry>() { entry });
                }
            }
        }

        /// <summary>
        /// Adds one target entry per moved card for the op at opNum; ops other than MOVE add
        /// nothing. The defaults are 0.30 s per move, 0.05 s between cards and 0.2 s after the op.
        /// </summary>
        public void ContinueAnimation(CardAction action, int opNum)
        {
            // Pile children are refreshed before each card's destination is read from its Parent
            // and pile offset below.
            SupplyView.UpdatePileChildren(false);

            float timeToAnimate = ANIMATION_LENGTH;
            float singleCardDelay = CARD_DELAY;
            float pileDelay = ANIMATION_DELAY;

            // With rules off, the cards of one op start together and ops are 0.05 s apart.
            if (!SupplyView.CardSupply.EnforceGameRules)
            {
                timeToAnimate = ANIM_LENGTH_DRAW;
                singleCardDelay = 0;
                pileDelay = CARD_DELAY;
            }

            CardOp op = action.Ops[opNum];
            if (op.Opcode == CardOp.Op.MOVE)
            {
                Pile fromPile = op.GetPile(CardOp.eMoveParams.FROM_PILE);
                Pile toPile = op.GetPile(CardOp.eMoveParams.TO_PILE);
                int numCards = op.GetNumber(CardOp.eMoveParams.NUM_CARDS);

                if (fromPile.Type == "Stock")
                {
                    timeToAnimate = ANIM_LENGTH_DRAW;
                    singleCardDelay = CARD_DELAY_DRAW;
                }

                // Undo plays the move backwards, with the cards now sitting in the original source
                // pile. The piles are swapped and every timing drops to 75%, e.g. 0.30 s becomes
                // 0.225 s.
                if (IsUndoing)
                {
                    Pile temp = fromPile;
                    fromPile = toPile;
                    toPile = temp;
                    singleCardDelay *= 0.75f;
                    pileDelay *= 0.75f;
                    timeToAnimate *= 0.75f;
                }

                PileView fromPileView = SupplyView.GetPileView(fromPile);
                PileView toPileView = SupplyView.GetPileView(toPile);

                bool moveAllCardsToFromPile = false;
                // A negative count marks a move whose cards are walked bottom-first; its size is
                // the card count.
                if (numCards < 0)
                {
                    moveAllCardsToFromPile = true;
                    numCards = -numCards;
                }

                // Long actions run faster: with more than 24 ops, both gaps drop to 40%.
                if (action.Ops.Count > 24)
                {
                    pileDelay *= 0.4f;
                    singleCardDelay *= 0.4f;
                }

                // More than 13 cards counts as a deal: the card gap is multiplied by 0.10, so 0.05
                // s becomes 0.005 s, and the deal sound starts. Moves of 7 to 13 cards use a
                // quarter of the gap, 0.0125 s.
                if (numCards > 13)
                {
                    singleCardDelay *= CARD_DELAY_DRAW;
                    IsDeal = true;
                    EngineManagers.Sounds.PlaySound("Deal_FreeCell");
                }
                else if (numCards > 6)
                {
                    singleCardDelay *= 0.25f;
                }

                // Moves to or from a face-down pile happen at once. Otherwise any pending
                // DelayNextAnimation amount is added to the timer a single time.
                if (fromPileView.CardFacing == PileView.Facing.FACE_DOWN ||
                    toPileView.CardFacing == PileView.Facing.FACE_DOWN)
                {
                    timeToAnimate = 0.0f;
                    pileDelay = 0.0f;
                    singleCardDelay = 0.0f;
                }
                else if (NextAnimationDelay > 0)
                {
                    AnimationDelayTimer += NextAnimationDelay;
                    NextAnimationDelay = 0;
                }

                // Cards are read from the destination pile. With a positive count the offsets run
                // 1..n, top first; with a negative one they run n..1, e.g. 3 cards give 3, 2, 1.
                for (int cardNum = 0; cardNum < numCards; ++cardNum)
                {
                    int offsetFromTop = cardNum + 1;
                    if (moveAllCardsToFromPile)
                    {
                        offsetFromTop = numCards - cardNum;
                    }
                    Card card = toPile.NthFromTop(offsetFromTop);
                    CardView cardView = SupplyView.GetCardView(card);

                    AnimationEntry entry = new AnimationEntry();
                    entry.Wait = AnimationDelayTimer;
                    entry.Speed = timeToAnimate;
                    cardView.SceneTransform.Decompose(out entry.WorldScale, out entry.WorldRot, out entry.WorldPos);

                    // The target is the card's slot in its pile, in the parent's space, converted
                    // to world space with its Z kept.
                    Vector2 pileOffset = cardView.GetCardPositionInPile(null, true);
                    entry.WorldPos = cardView.Parent.ToGlobal(new Vector3(pileOffset.X, pileOffset.Y, cardView.Z));

                    if (toPileView.CardFacing == PileView.Facing.FACE_UP)
                    {
                        entry.CardFlip = 1.0f;
                    }
                    else
                    {
                        entry.CardFlip = 0.0f;
                    }

                    // During a deal each card waits on a falling layer and moves on a rising one.
                    // With a Count of 52 the first dealt card gets 58 and 58, the second 57 and
                    // 59, so later cards wait under earlier ones but land on top.
                    if (IsDeal && numCards < 52)
                    {
                        entry.ForceLayer = 6 + card.Supply.Count - DealCardNum;
                        entry.ForceLayerOnMove = 6 + card.Supply.Count + DealCardNum;
                        DealCardNum++;
                    }

                    // A foundation move spawns an effect sprite behind the other children. It
                    // appears after 0.15 s, grows from 0.40625 to 0.609375 scale while fading out
                    // over 0.8 s, then removes itself.
                    if (toPile.Type == "Foundation")
                    {
                        SpriteNode effectNode = new SpriteNode("gameplay:foundation_effect");
                        effectNode.Position = toPileView.Position;
                        effectNode.TextureAlphaEnabled = true;
                        effectNode.InputEnabled = false;
                        effectNode.ScaleUniform = 0.40625f;
                        effectNode.Alpha = 0;
                        SupplyView.AddChildAt(effectNode, 0);

                        Tween.Start(effectNode)
                            .Wait(0.15f)
                            .Then()
                            .FadeTo(1, 0)
                            .Then()
                            .ScaleTo(new Vector3(0.609375f), 0.8f, Cubic.EaseOut)
                            .And()
                            .FadeTo(0, 0.8f, Cubic.EaseOut)
                            .Then()
                            .Call((node) =>
                            {
                                node.Parent.RemoveChild(node);
                            });
                    }

                    // The list is looked up here, not created, so BeginAnimation must already have
                    // recorded this card in the current action or set.
                    AnimationList[cardView].Add(entry);

                    // The card gap is added only for multi-card moves, and the op gap after each
                    // op. E.g. 3 cards at default timing start at 0, 0.05 and 0.10 s, and the next
                    // op starts 0.35 s after this one.
                    if (numCards > 1)
                    {
                        AnimationDelayTimer += singleCardDelay;
                    }
                }
                AnimationDelayTimer += pileDelay;
            }
        }

        /// <summary>
        /// Builds one tween chain per node that has a target entry and counts the chains in
        /// tweensToFinish. callThisWhenFinished runs when the last chain ends, or right away if
        /// there are none.
        /// </summary>
        public void EndAnimation(CardAction action, AnimationCompletionDelegate callThisWhenFinished)
        {
            int tweensToFinish = 0;
            TweenCache.Clear();

            foreach (SceneNode node in AnimationList.Keys)
            {
                List<AnimationEntry> tweenList = AnimationList[node];
                // A node with only its recorded entry did not move, so it gets no tween.
                if (tweenList.Count < 2)
                {
                    continue;
                }

                if (node is CardView)
                {
                    (node as CardView).Animating = true;
                }

                Tween tween;
                ++tweensToFinish;
                if (TweenCache.ContainsKey(node))
                {
                    tween = TweenCache[node].Then();
                }
                else
                {
                    // A node still tweening from an earlier call has the new steps chained after
                    // its first running tween rather than run in parallel.
                    List<Tween> tweens = Tween.GetTweens(node);
                    if (tweens != null && tweens.Count > 0)
                    {
                        tween = tweens[0].Then();
                    }
                    else
                    {
                        tween = Tween.Start(node);
                    }

                    tween.Completed += (t, n) => TweenCache.Remove(n.Data as SceneNode);
                    TweenCache.Add(node, tween);
                }
                
                for (int tweenNum = 0; tweenNum < tweenList.Count; ++tweenNum)
                {
                    AnimationEntry tweenEntry = tweenList[tweenNum];
                    // Entries are in world space. The point and the scale are both brought into
                    // the parent's space, the scale without translation.
                    Vector3 scaledWorldPos = Vector3.TransformCoordinate(tweenEntry.WorldPos, node.Parent.InverseSceneTransform);
                    Vector3 scaledWorldScale = Vector3.TransformNormal(tweenEntry.WorldScale, node.Parent.InverseSceneTransform);


                    if (tweenEntry.ForceLayer != null && node is CardView)
                    {
                        (node as CardView).LayerWhileAnimating = tweenEntry.ForceLayer.Value;
                    }

                    // The recorded entry snaps the node into place before any movement. Later
                    // entries wait, then move, scale and flip together with quintic easing over
                    // Speed seconds.
                    if (tweenNum == 0)
                    {

                        node.SetPosition(scaledWorldPos);
                        node.SetScale(scaledWorldScale);
                    }
                    else
                    {
                        tween = tween.Wait(tweenEntry.Wait).Then();
                            
                        // The one-shot start callback attaches to the first step that actually
                        // waits and runs when that wait ends. It is then cleared, so only one node
                        // fires it.
                        if (tweenEntry.Wait > 0 && nextAnimationAction != null)
                        {
                            tween = tween.Call(nextAnimationAction)
                                .And(); // IMPORTANT: do not chain on top of the wait, weird stuff happens
                            nextAnimationAction = null;
                        }

                        // The moving layer is applied only when the wait ends, alongside the move.
                        if (tweenEntry.ForceLayerOnMove != null && node is CardView)
                        {
                            tween = tween.Call(() => { (node as CardView).LayerWhileAnimating = tweenEntry.ForceLayerOnMove.Value; })
                                .And(); // IMPORTANT: do not chain on top of the wait, weird stuff happens
                        }
                        tween = tween.MoveTo(scaledWorldPos, tweenEntry.Speed, Quintic.EaseOut)
                            .And()
                            .ScaleTo(scaledWorldScale, tweenEntry.Speed, Quintic.EaseOut);

                        if (node is CardView)
                        {
                            tween = tween.And()
                                .CustomTo(new Tween.SetPropertyFunc<float>((node as CardView).SetCardFlipAngle),
                                  new Tween.GetPropertyFunc<float>((node as CardView).GetCardFlipAngle),
                                      tweenEntry.CardFlip, tweenEntry.Speed, Quintic.EaseOut);
                        }
                    }

                    tween = tween.Then();

                    // After the step the forced layer is released, and the card returns to its
                    // normal layering.
                    if (tweenEntry.ForceLayer != null && node is CardView)
                    {
                        tween = tween.Call((n) =>
                        {
                            if (n is CardView)
                            {
                                (n as CardView).LayerWhileAnimating = null;
                            }
                        });
                    }
                }

                // When the whole chain ends, the card's Animating flag is cleared and the shared
                // counter goes down by one.
                tween = tween.Call(StopAnimating);
                // This lambda captures tweensToFinish, so every chain decrements the same counter
                // even after this method returns.
                tween = tween.Call(() => EndAnimTrigger(ref tweensToFinish, callThisWhenFinished));
            }
            AnimationList.Clear();
            TweenCache.Clear();

            // The lock keeps this check from overlapping EndAnimTrigger calls made by finishing
            // tweens.
            lock (AnimationLock)
            {
                if (tweensToFinish == 0)
                {
                    callThisWhenFinished.Invoke(action);
                }
            }
        }

        /// <summary>
        /// Both time-scale accessors ignore the node and the property, and read or write the
        /// engine-wide time scale.
        /// </summary>
        public void GetTweenedTimeScale(ISceneNode node, TweenableProperty prop, out float timeScale)
        {
            timeScale = EngineManagers.TimeScale;
        }
        public void SetTweenedTimeScale(ISceneNode node, TweenableProperty prop, float timeScale)
        {
            EngineManagers.TimeScale = timeScale;
        }

        private void StopAnimating(ISceneNode node)
        {
            if (node is CardView)
            {
                (node as CardView).Animating = false;
            }
        }

        public event ShuffleFinishedDelegate OnShuffleFinished;

        /// <summary>
        /// Runs once per finished chain. The chain that brings the counter to zero ends any
        /// shuffle, stopping the deal sound and raising OnShuffleFinished, then reports
        /// AnimatingAction to onComplete.
        /// </summary>
        private void EndAnimTrigger(ref int tweensToFinish, AnimationCompletionDelegate onComplete)
        {
            lock (AnimationLock)
            {
                --tweensToFinish;
                if (tweensToFinish == 0)
                {
                    if (IsShuffling)
                    {
                        IsShuffling = false;

                        EngineManagers.Sounds.StopSound("Deal_FreeCell");

                        if (OnShuffleFinished != null)
                        {
                            OnShuffleFinished();
                        }
                    }

                    if (onComplete != null)
                    {
                        onComplete(AnimatingAction);
                    }
                }
            }
        }

        public IGameEndAnimator WinAnimator
        {
            get;
            set;
        }

        /// <summary>
        /// Stops any running win animation and marks a shuffle in progress; EndAnimTrigger clears
        /// the mark when a chain batch ends.
        /// </summary>
        public void BeginShuffleAnimation()
        {
            if (WinAnimator != null)
            {
                WinAnimator.EndAnimation();
            }

            IsShuffling = true;
        }

        public bool IsShuffleAnimationRunning()
        {
            return IsShuffling;
        }

        /// <summary>
        /// Challenge games clear WinAnimator and finish at once. The compact layout also finishes
        /// at once but keeps any existing WinAnimator. Otherwise a new animator is created and
        /// started with the callback.
        /// </summary>
        public void TriggerWinAnimation(Action endAnimationCallback)
        {
            if (SupplyView.CardSupply.Authority.IsChallenge)
            {
                WinAnimator = null;
                if (endAnimationCallback != null)
                {
                    endAnimationCallback();
                }

                return;
            }

            if (SupplyView.CurrentLayout == SupplyView.LayoutState.COMPACT)
            {
                if (endAnimationCallback != null)
                {
                    endAnimationCallback();
                }

                return;
            }
            
            WinAnimator = SupplyView.CreateGameEndAnimator();
            WinAnimator.BeginAnimation(endAnimationCallback, null, null, false);
        }

        /// <summary>
        /// With no win animator the ending popup is always shown; otherwise the animator decides.
        /// </summary>
        public bool ShouldShowEndingPopup()
        {
            if (WinAnimator == null)
            {
                return true;
            }
            
            return WinAnimator.ShouldShowEndingPopup();
        }

        public bool DoesAnimationBlockInput(CardAction action)
        {
            return false;
        }

        /// <summary>
        /// Stored here and added to the timer by the next MOVE op that does not involve a face-down
        /// pile.
        /// </summary>
        public void DelayNextAnimation(float delaySeconds)
        {
            NextAnimationDelay = delaySeconds;
        }

        /// <summary>
        /// Stored here; EndAnimation attaches it to the first step it builds that has a positive
        /// wait.
        /// </summary>
        public void OnNextAnimationStart(Action action)
        {
            this.nextAnimationAction = action;
        }
    }
}
