/*
 * Runs one auto-chess unit on the board: its per-level stats, the cell it occupies, jumps between
 * cells, target choice, timed attacks, death and revival. Init must run before any other method,
 * because they all read def, field and parameters. Each frame, Update advances an idle flourish
 * timer and an attack countdown, and currentState decides which one runs; MoveTo, SelectTarget,
 * Die and Ressurect change that state. Cell changes, damage and death are announced through static
 * events, so every listener hears about every unit. Subclasses override Attack and SelectTarget to
 * add effects or change targeting.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Game.Managers;
using Game.Weapons;

namespace AutoChess
{
    public class UnitBase : MonoBehaviour
    {
        private Field field;
        protected AutoChess.Model.UnitDef def;
        /// <summary>
        /// Working copy of this level's stats. TakeDamage lowers its health, while def keeps the
        /// untouched values used for the maximum health and for Ressurect.
        /// </summary>
        private AutoChess.Model.UnitParams parameters;

        private int level;
        /// <summary>
        /// Cell the unit stands on or is jumping towards. MoveTo switches it when a jump starts,
        /// not when it lands.
        /// </summary>
        private Cell occupedCell;
        /// <summary>
        /// Cell recorded by SaveInitialCell; Ressurect puts the unit back here.
        /// </summary>
        private Cell initialCell;

        protected UnitBase target;
        /// <summary>
        /// Jump height per unit of distance, so a 4-unit jump peaks 0.6 high.
        /// </summary>
        private const float jumpForce = 0.15f;
        /// <summary>
        /// Distance that maps to a 1-second jump in MoveTo.
        /// </summary>
        private const float maxDist = 10f;
        /// <summary>
        /// On death the unit sinks 0.3 units over 1.5 seconds before it is removed or hidden.
        /// </summary>
        private const float deathTime = 1.5f;
        private const float deathShift = 0.3f;

        /// <summary>
        /// The idle flourish fires after a random wait of 3 to 7 seconds. specMoveTime counts up
        /// towards specMoveCurrentTime.
        /// </summary>
        private const float specMoveMinTime = 3f;
        private const float specMoveMaxTime = 7f;
        private float specMoveCurrentTime;
        private float specMoveTime;

        /// <summary>
        /// Floor for the attack cooldown and also the size of its random jitter.
        /// </summary>
        protected const float minAttackCooldown = 0.2f;
        protected float attackTime;
        private bool isEnemy;
        private static string specMoveTriggerName = "aggro";
        private static string attackTriggerName = "attack";
        private static string dieTriggerName = "die";
        private static string jumpTriggerName = "jump";
        private static string victoryTriggerName = "victory";

        [SerializeField]
        private AudioClip attackSound;
        [SerializeField]
        private AudioClip jumpSound;
        [SerializeField]
        private AudioClip deadSound;

        public enum State
        {
            Idle = 0,
            Aggro = 10,
            Jumping = 20,
            Attack = 30,
            MovingToTarget = 40,
            Dead = 50,
        }
        protected State currentState;

        private Animator animator;
        /// <summary>
        /// These events are static, so subscribers hear every unit, and the empty delegates let the
        /// code invoke them without null checks.
        /// </summary>
        public static event Action<Cell, UnitBase> OnGoToCell = delegate { };
        public static event Action<Cell, UnitBase> OnGoOutFromCell = delegate { };
        public static event Action<UnitBase, int, int> OnTakeDamage = delegate { };
        public static event Action<UnitBase> OnDie = delegate { };

        public void Init(AutoChess.Model.UnitDef def, int level, Field field, bool isEnemy = false)
        {
            this.def = def;
            this.level = level;
            this.isEnemy = isEnemy;
            this.field = field;
            this.currentState = State.Idle;
            // level indexes paramsPerLevel directly and is clamped to the last entry: with three
            // entries, level 5 reads index 2.
            int pLevel = Mathf.Min(level, def.paramsPerLevel.Count - 1);
            this.parameters = new AutoChess.Model.UnitParams(def.paramsPerLevel[pLevel]);
            // Level 1 is drawn at 85% size and higher levels at full size; level 0 or below keeps
            // the prefab's scale.
            if(level == 1)
            {
                transform.localScale = Vector3.one * 0.85f;
            }
            else if(level > 1)
            {
                transform.localScale = Vector3.one;
            }
        }

        public AutoChess.Model.UnitDef GetDef()
        {
            return def;
        }

        public virtual void SelectTarget(List<UnitBase> targets)
        {
            // A living target is kept, so this returns early even when targets is empty.
            if (target != null && !target.IsDead()) return;

            if(targets.Count == 0)
            {
                this.currentState = State.Idle;
                return;
            }

            // The cooldown is at least 0.2, plus jitter of ±0.2: a 1.0 cooldown gives 0.8 to 1.2
            // seconds, and a 0.1 cooldown gives 0 to 0.4.
            attackTime = Mathf.Max(def.attackCooldown, minAttackCooldown)
                + UnityEngine.Random.Range(-minAttackCooldown, minAttackCooldown);

            float minDist = float.PositiveInfinity;
            Vector3 pos = transform.position;
            // Picks the nearest candidate by straight-line distance; on a tie the earlier one in
            // the list wins.
            foreach(var t in targets)
            {
                float d = Vector3.Distance(t.transform.position, pos);
                if(d < minDist)
                {
                    this.target = t;
                    minDist = d;
                }
            }

            List<Cell> emptyNeightbors = field.GetEmptyNeightbors(target.GetCell());
            // The unit's own cell is free for it, so a unit already next to the target stays there.
            if (field.GetNeightbors(target.GetCell()).Contains(this.occupedCell))
            {
                emptyNeightbors.Add(this.occupedCell);
            }
            // With no free cell beside the target, the unit drops it and idles, so a later
            // SelectTarget call can choose again.
            if(emptyNeightbors.Count == 0)
            {
                currentState = State.Idle;
                this.target = null;
            }
            else
            {
                if (emptyNeightbors.Contains(this.occupedCell))
                {
                    currentState = State.Attack;
                }
                else
                {
                    // Jumps to a random free neighbour; the unit enters Attack only when the jump
                    // tween completes.
                    MoveTo(emptyNeightbors[UnityEngine.Random.Range(0, emptyNeightbors.Count)], State.Attack);
                }
            }
        }

        public int GetLevel()
        {
            return this.level;
        }

        public bool IsEnemy()
        {
            return this.isEnemy;
        }

        public bool IsDead()
        {
            return this.currentState == State.Dead;
        }

        public void TakeDamage(int value)
        {
            if (this.IsDead()) return;

            // Health may go below zero here; Die then sets it to 0.
            this.parameters.health -= value;

            int pLevel = Mathf.Min(level, def.paramsPerLevel.Count - 1);
            // Listeners receive the current health and the level's full health.
            OnTakeDamage.Invoke(this, parameters.health, this.def.paramsPerLevel[pLevel].health);
            if (parameters.health <= 0)
            {
                this.Die();
            }
        }

        /// <summary>
        /// Call this while the unit stands on its starting cell, so that Ressurect has a cell to
        /// return to.
        /// </summary>
        public void SaveInitialCell()
        {
            this.initialCell = occupedCell;
        }

        /// <summary>
        /// State and full stats are restored before initialCell is checked, so without a saved cell
        /// the unit is revived where it is and is not reactivated.
        /// </summary>
        public void Ressurect()
        {
            this.currentState = State.Idle;
            int pLevel = Mathf.Min(level, def.paramsPerLevel.Count - 1);
            this.parameters = new AutoChess.Model.UnitParams(def.paramsPerLevel[pLevel]);

            if(initialCell == null)
            {
                Debug.LogWarning("Can not find initial cell!");
                return;
            }

            this.PutToCell(initialCell);
            this.transform.rotation = Quaternion.identity;
            this.gameObject.SetActive(true);
        }

        private void Die()
        {
            SoundManager.PlaySoundAtPosition(deadSound, transform.position, SoundManager.SoundType.Sound);

            this.parameters.health = 0;
            this.currentState = State.Dead;
            this.animator.SetTrigger(dieTriggerName);
            // Announces the freed cell at once, while the death tween is still playing.
            if (occupedCell != null)
            {
                OnGoOutFromCell(occupedCell, this);
            }
            OnDie(this);
            // After sinking, enemy units are destroyed, while player units are only deactivated so
            // that Ressurect can bring them back.
            this.transform.DOMove(transform.position + Vector3.down * deathShift, deathTime)
                           .OnComplete(() => { if (isEnemy) { Destroy(this.gameObject); } else { this.gameObject.SetActive(false); } });
        }

        public Cell GetCell()
        {
            return occupedCell;
        }

        public void MoveTo(Cell cell, State newState = State.Idle)
        {
            // A unit that is mid-jump or dead ignores new moves. While Jumping, both timers in
            // Update are paused too.
            if (currentState == State.Jumping || currentState == State.Dead) return;
            if (occupedCell != null && occupedCell == cell) return;

            currentState = State.Jumping;
            Vector3 pos = cell.transform.position;
            float dist = Vector3.Distance(this.transform.position, pos);
            // Jump duration grows with distance: 0 at 0 units and 1 second at 10 units. Lerp clamps,
            // so longer jumps also take 1 second.
            float jumpTime = Mathf.Lerp(0f, 1f, dist / maxDist);
            if(occupedCell != null)
            {
                OnGoOutFromCell(occupedCell, this);
            }
            occupedCell = cell;
            OnGoToCell(cell, this);
            // The jump animation plays only for moves longer than 3 units.
            if(dist > 3f)
            {
                this.animator.SetTrigger(jumpTriggerName);
            }

            SoundManager.PlaySoundAtPosition(jumpSound, transform.position, SoundManager.SoundType.Sound);
            // Makes one hop to pos. On landing the unit takes newState and, if it has a target,
            // turns to face the target at ground height.
            transform.DOJump(pos, dist * jumpForce, 1, jumpTime)
                .OnComplete(() => {
                    currentState = newState;
                    if(target != null)
                    {
                        transform.LookAt(new Vector3(target.transform.position.x, 0, target.transform.position.z));
                    }
                });
        }

        public void PutToCell(Cell cell)
        {
            if(occupedCell != null)
            {
                OnGoOutFromCell(occupedCell, this);
            }
            this.occupedCell = cell;
            OnGoToCell(cell, this);
            transform.position = cell.transform.position;
            // Enemies are turned 180 degrees from their current rotation on every placement.
            if (isEnemy) transform.Rotate(Vector3.up, 180f);
        }

        public bool IsOnField()
        {
            if (occupedCell == null) return false;
            // A unit standing on a slot cell counts as off the field.
            return !occupedCell.IsSlot();
        }

        public void SetVictory()
        {
            animator.SetTrigger(victoryTriggerName);
        }

        private void Awake()
        {
            this.animator = GetComponentInChildren<Animator>();
            this.specMoveCurrentTime = UnityEngine.Random.Range(specMoveMinTime, specMoveMaxTime);
        }

        private void Update()
        {
            this.ProcessSpecMove();
            this.ProcessAttack();
        }

        private void ProcessSpecMove()
        {
            // The idle flourish plays while Idle, and repeats while the unit stays Aggro after it.
            if (this.currentState != UnitBase.State.Idle && this.currentState != UnitBase.State.Aggro) return;

            specMoveTime += Time.deltaTime;
            if(specMoveTime > specMoveCurrentTime)
            {
                this.animator.SetTrigger(specMoveTriggerName);
                specMoveCurrentTime = UnityEngine.Random.Range(specMoveMinTime, specMoveMaxTime);
                specMoveTime = 0f;
                // After the first flourish the state becomes Aggro; the timer keeps running there
                // and restarts with a new random wait.
                currentState = State.Aggro;
            }
        }

        private void ProcessAttack()
        {
            if (this.currentState != UnitBase.State.Attack) return;
            // If the target is dead, the unit stays in Attack but the countdown pauses until a new
            // target is chosen.
            if (target == null || target.IsDead()) return;

            this.attackTime -= Time.deltaTime;
            if(this.attackTime <= 0)
            {
                this.Attack();
            }
        }

        /// <summary>
        /// A melee unit that is not next to its target hops to a free neighbour instead. attackTime
        /// is not reset on that path, so the attack fires on the first frame after landing.
        /// </summary>
        protected virtual void Attack()
        {
            if(def.unitType == AutoChess.Model.UnitDef.UnitType.Melee)
            {
                var neightbors = this.field.GetNeightbors(target.GetCell());
                if (!neightbors.Contains(this.occupedCell))
                {
                    var freeCells = this.field.GetEmptyNeightbors(target.GetCell());
                    if(freeCells.Count == 0)
                    {
                        this.currentState = State.Idle;
                        this.target = null;
                    }
                    else
                    {
                        this.MoveTo(freeCells[UnityEngine.Random.Range(0, freeCells.Count)], State.Attack);
                    }
                    return;
                }
            }
            SoundManager.PlaySoundAtPosition(attackSound, transform.position, SoundManager.SoundType.Sound);
            transform.LookAt(target.transform);
            animator.SetTrigger(attackTriggerName);
            this.target.TakeDamage(parameters.damage);
            // The next attack is timed the same way as in SelectTarget.
            attackTime = Mathf.Max(def.attackCooldown, minAttackCooldown)
                + UnityEngine.Random.Range(-minAttackCooldown, minAttackCooldown);
        }
    }
}
