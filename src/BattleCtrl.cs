/*
 * Runs a turn-based battle against enemies spawned for the current place, then pays out rewards
 * and hands control back to exploring. Encount moves currentState from END to INIT, StartWait
 * advances it to TURNINIT, WaitEndTurnAndBattleEnd returns it to TURN after each action, and
 * IsBattleEnd parks it in WAIT until a reward coroutine sets END again. Each attack goes through
 * DecideTarget and then CalcDamage, which applies damage, heals or status effects and writes lines
 * to the BattleLogManager on the same GameObject. Skills fire automatically through JudgeUseSkill
 * or from a button through ActivateSkill.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;

public partial class BattleCtrl : MonoBehaviour
{
    /// <summary>
    /// Delays are in seconds; FIND_TREASURE is the base treasure chance, to which the party drop
    /// modifier is added.
    /// </summary>
    private const float TURNWAIT = 1.0f;
    private const float STARTWAIT = 3.0f;
    private const float FIND_TREASURE = 0.1f;
    private const float WAIT_TREASUREOPEN = 6.0f;
    private const float WAIT_NOTREASURE = 3.0f;

    public List<GameObject> playerGOs;
    public List<GameObject> enemyGOs;
    public GameObject popupBossResult;
    public GameObject popupLose;
    public Text bossResultTxt;
    public GameObject popupMessage;
    public GameObject popupReviewMessage;
    public Text messageTxt;
    public GameObject statusEffectPrefab;
    public List<GameObject> attackedEffectPrefabs;
    public GameObject popupDamagePrefab;
    public GameObject popupCritDamagePrefab;
    public GameObject skillPrefab;
    public bool enableAutoSkill;

    [HideInInspector]
    public BattleStates currentState;

    [HideInInspector]
    public bool isBoss;

    public enum BattleStates
    {
        INIT,
        TURNINIT,
        TURN,
        ENCOUNT,
        END,
        /// <summary>
        /// Set once a side is wiped out; it holds until a reward coroutine sets END.
        /// </summary>
        WAIT,
    }

    /// <summary>
    /// True until the first enemies spawn after Start; that first spawn skips the Appear animation
    /// trigger.
    /// </summary>
    bool isFirstPop = true;

    BattleLogManager battleLogManager;
    List<Character> enemies;
    Queue<Character> turnOrder;
    PlayerManager playerManager;

    List<Equip> acquiredEquips;
    /// <summary>
    /// Place ids whose first boss clear shows a story popup in ExploreResult.
    /// </summary>
    List<int> existMessageId = new List<int> { 1, 17, 45, 55 };
    /// <summary>
    /// Place id of a boss cleared for the first time in EndBattle; 0 means none, which
    /// ExploreResult checks before showing a story popup.
    /// </summary>
    int defeatFirstBossId;

    /// <summary>
    /// Hides every actor slot and leaves the battle idle in END, so nothing starts until Encount;
    /// player info is set up only when GameManager already holds a PlayerManager.
    /// </summary>
    void Start()
    {
        DisableSkillBtn();
        isBoss = false;

        popupBossResult.SetActive(false);

        acquiredEquips = new List<Equip>();
        battleLogManager = GetComponent<BattleLogManager>();
        battleLogManager.Reset();

        // reset actors
        foreach (var go in enemyGOs)
        {
            go.SetActive(false);
        }
        foreach (var go in playerGOs)
        {
            go.SetActive(false);
        }

        if (GameManager.instance.playerManager != null)
        {
            InitPlayerInfo();
        }

        currentState = BattleStates.END;
    }

    // player info is changed in camp or explore scene
    public void InitPlayerInfo()
    {
        playerManager = GameManager.instance.playerManager;

        foreach (var c in GameManager.instance.playerManager.Party())
        {
            c.CurrentHP = c.TotalHP;
            c.ActionNum = 0;
        }

        ConnectPlayerAndGO();
    }

    /// <summary>
    /// Only records whether this is a boss fight and sets INIT; it spawns nothing itself.
    /// </summary>
    public void Encount(bool boss)
    {
        isBoss = boss;
        currentState = BattleStates.INIT;
    }

    IEnumerator StartWait()
    {
        // At gameSpeed 2 the 3 second intro wait becomes 1.5 seconds before turns start.
        yield return new WaitForSeconds(STARTWAIT / ExploreManager.instance.gameSpeed);
        currentState = BattleStates.TURNINIT;
    }

    /// <summary>
    /// Counts one action per call and decides whether the skill fires; with whole-number counts and
    /// ActiveTurn 3, ActionNum 1 and 2 give 0 and the third action gives 1. Enemies, and players
    /// when auto skill is on, fire at once and restart the count; otherwise the player's button is
    /// enabled and ActionNum keeps growing, so the skill stays ready until ActivateSkill uses it.
    /// </summary>
    ActiveSkill JudgeUseSkill(Character c, bool enableAutoSkill)
    {
        if (c.activeSkill != null)
        {
            c.ActionNum++;
            if (c.ActionNum / c.activeSkill.ActiveTurn > 0)
            {
                if (!c.IsPlayer || enableAutoSkill)
                {
                    c.ActionNum = 0;
                    DisableSkillBtn(c);
                    return c.activeSkill;
                }
                else
                {
                    EnableSkillBtn(c);
                    return null;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Fills up to three enemy slots, each with a random pick from the enemies the place generates;
    /// a null pick leaves that slot out of the returned list.
    /// </summary>
    List<Character> CreateEnemies()
    {
        var enemies = new List<Character>();

        for (int i = 0; i < 3; i++)
        {
            var e = Enhancer.Random(GameManager.instance.mapDatabase.GenerateEnemiesFromPlaceId(GameManager.instance.CurrentPlaceId));
            if (e != null)
            {
                e.go = enemyGOs[i];
                e.go.GetComponent<CharacterPersona>().Initialize(e);
                e.go.SetActive(true);
                if (!isFirstPop)
                {
                    e.go.GetComponent<Animator>().SetTrigger("Appear");
                }
                enemies.Add(e);
            }
        }
        if (isFirstPop)
        {
            isFirstPop = false;
        }

        return enemies;
    }

    /// <summary>
    /// Boss fights use only the first enemy slot; the returned list is empty if the place yields no
    /// boss.
    /// </summary>
    List<Character> CreateBoss()
    {
        var enemies = new List<Character>();

        var e = GameManager.instance.mapDatabase.GenerateBossFromPlaceId(GameManager.instance.CurrentPlaceId);
        if (e != null)
        {
            e.go = enemyGOs[0];
            e.go.GetComponent<CharacterPersona>().Initialize(e);
            e.go.SetActive(true);
            if (!isFirstPop)
            {
                e.go.GetComponent<Animator>().SetTrigger("Appear");
            }
            enemies.Add(e);
        }
        if (isFirstPop)
        {
            isFirstPop = false;
        }

        return enemies;
    }


    /// <summary>
    /// Players target living enemies and enemies target the living party; the list is rebuilt on
    /// each call, so deaths earlier in the turn are reflected.
    /// </summary>
    List<Character> LivedOpponents(Character c)
    {
        List<Character> opponents = new List<Character>();
        if (c.IsPlayer)
        { // player
            foreach (var o in enemies)
            {
                if (o.IsAlive())
                {
                    opponents.Add(o);
                }
            }
        }
        else
        { // enemy
            foreach (var o in GameManager.instance.playerManager.Party())
            {
                if (o.IsAlive())
                {
                    opponents.Add(o);
                }
            }
        }
        return opponents;
    }

    bool ExistLivedPlayer()
    {
        return GameManager.instance.playerManager.Party().Any(c => c.IsAlive());
    }

    bool ExistLivedEnemy()
    {
        return enemies.Any(c => c.IsAlive());
    }

    /// <summary>
    /// Returns null for no opponents and for the Self and AllUs ranges, which CalcDamage handles
    /// through its status and heal branches instead of targets. A null skill counts as a
    /// single-target attack: players always hit the first living opponent in list order, and
    /// enemies pick by weight.
    /// </summary>
    List<Character> DecideTarget(Character attacker, List<Character> opponents, ActiveSkill skill)
    {
        if (opponents == null || opponents.Count <= 0) { return null; }
        if (skill == null || skill.Range == Target.Range.Single)
        { // singleTarget
            if (attacker.IsPlayer)
            {
                return new List<Character> { opponents.First(o => o.IsAlive()) }; // 1st target is no dead
            }
            else
            {
                return new List<Character> { GetWeightedSingleTarget(opponents) };
            }
        }
        switch (skill.Range)
        {
            case Target.Range.All:
                return opponents;
            case Target.Range.Self:
                return null;
            case Target.Range.AllUs:
                return null;
            default:
                print("target unset");
                return null;
        }
    }

    /// <summary>
    /// Enemies favour front positions: living opponents sorted by Position get 50, 40, 30, 20, 10,
    /// so at most five may be alive. Each taunt effect adds 100; with three alive and the second
    /// taunting, the weights are 50, 140, 30, total 220, and draws 50 to 189 pick the second.
    /// </summary>
    Character GetWeightedSingleTarget(List<Character> opponents)
    {
        var weight = new List<int> { 50, 40, 30, 20, 10 };
        weight = weight.GetRange(0, opponents.Count(o => o.IsAlive()));
        var i = 0;
        foreach (var o in opponents.OrderBy(c => c.Position).Where(o => o.IsAlive()))
        {
            foreach (var effect in o.statusEffects)
            {
                if (effect.IsTaunt)
                {
                    weight[i] += 100;
                }
            }
            i++;
        }

        var total = weight.Sum();
        // The int overload of Random.Range excludes total, so rand runs 0 to total-1 and each slot
        // takes as many draws as its weight: with 50, 40, 30, draws 0 to 49 pick the first slot.
        var rand = Random.Range(0, total);

        i = 0;
        foreach (var w in weight)
        {
            rand -= w;
            if (rand < 0)
            {
                // Rebuilds the same Position order of living opponents, so index i matches the
                // weight slot that ended the draw.
                return opponents.OrderBy(c => c.Position).Where(o => o.IsAlive()).ToList()[i];
            }
            i++;
        }
        print("not found target");
        return null;
    }

    /// <summary>
    /// Resolves one action by trying its branches in order: aura effect, self effect, heal, then
    /// plain damage. Only the damage branch uses targets, so aura, self and heal skills ignore what
    /// DecideTarget returned. A null skill is a normal attack with multiplier 1 and no effect.
    /// </summary>
    void CalcDamage(Character attacker, List<Character> targets, ActiveSkill skill)
    {
        attacker.go.GetComponent<Animator>().SetTrigger("Attack");

        double damageMultiplier = 1.0;
        StatusEffect debuff = null;
        if (skill != null)
        {
            SoundManager.instance.PlaySkillSE();
            CreateSkillPopup(skill, attacker);
            damageMultiplier = skill.DamageMultiplier;
            debuff = skill.statusEffect;
            PrintLog(string.Format("{0}は{1}を発動", attacker.NameWithColor, skill.Name));
            if (attacker.go.GetComponentInChildren<ParticleSystem>() != null)
            {
                attacker.go.GetComponentInChildren<ParticleSystem>().Play();
            }
        }

        // Aura effects go to the attacker alone for Self range, otherwise to every member of the
        // attacker's side, dead or alive. Each receiver gets its own deep copy, so RemainTurn and
        // the icon are tracked per character.
        if (debuff != null && debuff.IsAura)
        {
            if (skill.Range == Target.Range.Self)
            {
                debuff = (StatusEffect)Enhancer.DeepCopy(debuff);
                AddStatusEffect(debuff, attacker);
            }
            else if (attacker.IsPlayer)
            {
                foreach (var t in GameManager.instance.playerManager.Party())
                {
                    if (skill.statusEffect != null) // not buff
                    {
                        debuff = (StatusEffect)Enhancer.DeepCopy(debuff);
                    }
                    AddStatusEffect(debuff, t);
                }
            }
            else
            {
                foreach (var t in enemies)
                {
                    if (skill.statusEffect != null) // not buff
                    {
                        debuff = (StatusEffect)Enhancer.DeepCopy(debuff);
                    }
                    AddStatusEffect(debuff, t);
                }
            }
        }
        else if (debuff != null && skill.Range == Target.Range.Self)
        {
            debuff = (StatusEffect)Enhancer.DeepCopy(debuff);
            AddStatusEffect(debuff, attacker);
        }
        else if (skill != null && skill.isHeal)
        {
            // Single heal picks the living member with the lowest HP ratio, and a tie keeps the
            // earlier member. For example, a member at 150 of 200 HP is healed by 100 and clamped
            // back to 200.
            if (skill.Range == Target.Range.Single)
            {
                Player weakest = null;
                foreach (var p in GameManager.instance.playerManager.Party())
                {
                    if (p.IsAlive())
                    {
                        var currentHpRate = (float)p.CurrentHP / (float)p.TotalHP;
                        if (weakest == null || currentHpRate < (float)weakest.CurrentHP / (float)weakest.TotalHP)
                        {
                            weakest = p;
                        }
                    }
                }
                // Reached when no party member is alive; the action then does nothing.
                if (weakest == null)
                {
                    print("NULL");
                    return;
                }

                var healAmount = (int)(weakest.TotalHP * 0.5);
                weakest.CurrentHP = Mathf.Clamp(weakest.CurrentHP + healAmount, 0, weakest.TotalHP);
                PrintLog(string.Format("{0}の体力が{1}回復", weakest.NameWithColor, healAmount));
                weakest.go.GetComponent<CharacterPersona>().SetHealthbarLength(weakest.CurrentHP, weakest.TotalHP);
            }
            else
            {
                // Group heal restores 30 percent of each living member's TotalHP, truncated and
                // capped at TotalHP.
                foreach (var p in GameManager.instance.playerManager.Party())
                {
                    if (p.IsAlive())
                    {
                        var healAmount = (int)(p.TotalHP * 0.3);
                        p.CurrentHP = Mathf.Clamp(p.CurrentHP + healAmount, 0, p.TotalHP);
                        p.go.GetComponent<CharacterPersona>().SetHealthbarLength(p.CurrentHP, p.TotalHP);
                    }
                }
                PrintLog(string.Format("全員の体力が回復"));
            }
        }
        else
        {
            if (targets == null) { return; }
            foreach (var t in targets)
            {
                // Base damage is ATK times the multiplier, truncated, minus half DEF, floored at
                // 1: ATK 100, multiplier 1.5 and DEF 40 give 150 - 20 = 130. The 0.7 to 1.3 roll
                // comes after the floor, so a base of 1 can truncate to 0.
                var totalDamage = Mathf.Clamp(((int)(attacker.TotalATK * damageMultiplier) - t.TotalDEF / 2), 1, int.MaxValue);
                totalDamage = (int)(totalDamage * Random.Range(0.7f, 1.3f));
                var crit = false;
                var guard = false;
                var evade = false;
                // Crit multiplies by TotalCritDmg before the defence rolls, so a guarded crit is
                // halved after it has been multiplied.
                if (ProbabilityCalculator.Judge(attacker.TotalCritPercent))
                {
                    totalDamage = (int)(totalDamage * attacker.TotalCritDmg);
                    crit = true;
                    SoundManager.instance.PlayCliticalAttackSE();
                }
                else
                {
                    SoundManager.instance.PlayAttackSE();
                }
                // Evade is rolled before guard, so a guard can only happen when the evade roll
                // fails; evade zeroes the damage and guard halves it with integer division.
                if (ProbabilityCalculator.Judge(t.TotalEvade))
                {
                    // 回避
                    totalDamage = 0;
                    evade = true;
                    t.go.GetComponent<Animator>().SetTrigger("Evade");
                    SoundManager.instance.PlayEvadeSE();
                }
                else if (ProbabilityCalculator.Judge(t.TotalGuard))
                {
                    // ガード
                    totalDamage /= 2;
                    guard = true;
                    t.go.GetComponent<Animator>().SetTrigger("Guard");
                    SoundManager.instance.PlayGuardSE();
                }
                else
                {
                    t.go.GetComponent<Animator>().SetTrigger("Attacked");
                }
                // HP is clamped to 0..TotalHP, so damage never pushes it below zero.
                t.CurrentHP = Mathf.Clamp(t.CurrentHP - totalDamage, 0, t.TotalHP);
                t.go.GetComponent<CharacterPersona>().SetHealthbarLength(t.CurrentHP, t.TotalHP);
                PrintLog(DamageDescription(attacker.NameWithColor, t.NameWithColor, totalDamage, skill, crit, guard, evade));

                GameObject attackedGO = Instantiate(Enhancer.Random(attackedEffectPrefabs));
                attackedGO.transform.SetParent(t.go.transform, false);

                GameObject damagePopup;
                if (crit)
                {
                    damagePopup = Instantiate(popupCritDamagePrefab);
                }
                else
                {
                    damagePopup = Instantiate(popupDamagePrefab);
                }
                damagePopup.GetComponent<Text>().text = totalDamage.ToString();
                damagePopup.transform.SetParent(t.go.transform, false);

                // Each target gets a fresh copy of the skill's effect, added even when the hit was
                // evaded; a null debuff is skipped by AddStatusEffect.
                if (debuff != null)
                {
                    debuff = (StatusEffect)Enhancer.DeepCopy(skill.statusEffect);
                }
                AddStatusEffect(debuff, t);

                // A killed target loses all its effects and their icons at once.
                if (!t.IsAlive())
                {
                    PrintLog(string.Format("{0}は死亡", t.NameWithColor));
                    ForceRemoveStatusEffect(t);
                    t.go.GetComponent<Animator>().SetTrigger("Dead");
                }
            }
        }
    }

    /// <summary>
    /// Builds the log line; guard and evade are exclusive in CalcDamage, and guard is checked first
    /// here. The skill argument is not used in the text.
    /// </summary>
    string DamageDescription(string attacker, string target, int dmg, ActiveSkill skill, bool crit, bool guard, bool evade)
    {
        var critStr = string.Empty;
        if (crit) { critStr = "<color=red>必殺</color>"; }
        var attackDesc = "攻撃";

        var defStr = string.Empty;
        if (guard)
        {
            defStr = "(<color=red>ガード</color>)";
        }
        else if (evade)
        {
            defStr = "(<color=red>回避</color>)";
        }

        return attacker + "の" + critStr + attackDesc + ":" + target + "に" + dmg + "のダメージ" + defStr;
    }

    /// <summary>
    /// The skill name panel floats 30 units up over two seconds and destroys itself when the tween
    /// completes.
    /// </summary>
    void CreateSkillPopup(ActiveSkill skill, Character c)
    {
        GameObject skillPanel = Instantiate(skillPrefab);
        skillPanel.GetComponentInChildren<Text>().text = skill.Name;
        skillPanel.transform.SetParent(c.go.transform, false);
        skillPanel.transform.DOLocalMoveY(skillPanel.transform.localPosition.y + 30, 2.0f).OnComplete(() =>
        {
            Destroy(skillPanel);
        });
    }

    /// <summary>
    /// Null is ignored, so callers can pass an absent effect. The effect keeps a reference to its
    /// icon so that both removal methods can destroy it.
    /// </summary>
    void AddStatusEffect(StatusEffect statusEffect, Character target)
    {
        if (statusEffect == null)
        {
            return;
        }
        target.statusEffects.Add(statusEffect);

        var statusEffectIcon = Instantiate(statusEffectPrefab);
        statusEffect.icon = statusEffectIcon;
        statusEffectIcon.GetComponent<StatusEffectIcon>().Initialize(statusEffect.GetSprite);
        statusEffectIcon.transform.SetParent(target.go.GetComponent<CharacterPersona>().statusEffectsPanel.transform, false);
    }

    /// <summary>
    /// Ticks every effect down by one turn, so an effect at RemainTurn 1 expires on this call.
    /// Expired effects are collected first and removed afterwards, because the list cannot change
    /// while foreach walks it.
    /// </summary>
    void RemoveStatusEffect(Character c)
    {
        List<StatusEffect> removeEffect = new List<StatusEffect>();
        foreach (var s in c.statusEffects)
        {
            s.RemainTurn--;
            if (s.RemainTurn <= 0)
            {
                removeEffect.Add(s);
                Destroy(s.icon);
            }
        }
        foreach (var s in removeEffect)
        {
            c.statusEffects.Remove(s);
        }
    }

    /// <summary>
    /// Destroys every icon and replaces the list instead of clearing it.
    /// </summary>
    void ForceRemoveStatusEffect(Character c)
    {
        foreach (var s in c.statusEffects)
        {
            Destroy(s.icon);
        }
        c.statusEffects = new List<StatusEffect>();
    }

    /// <summary>
    /// The battle-end check runs before the delay, so victory or defeat is handled at once. A
    /// character that just used a skill manually skips one turn delay and has its skilled flag
    /// reset; TURN is restored only when the battle goes on.
    /// </summary>
    IEnumerator WaitEndTurnAndBattleEnd(Character c)
    {
        var battleEnd = IsBattleEnd();
        if (!c.skilled)
        {
            yield return new WaitForSeconds(TURNWAIT / ExploreManager.instance.gameSpeed);
        }
        else
        {
            c.skilled = false;
        }

        if (!battleEnd)
        {
            currentState = BattleStates.TURN;
        }
    }

    /// <summary>
    /// Enemy wipe is checked first, so when both sides are down the battle counts as won.
    /// </summary>
    bool IsBattleEnd()
    {
        if (!ExistLivedEnemy())
        {
            DisableSkillBtn();
            EndBattle();
            currentState = BattleStates.WAIT;
            return true;
        }

        if (!ExistLivedPlayer())
        {
            DisableSkillBtn();
            GameManager.instance.ShowInterstitial();
            popupLose.SetActive(true);
            popupLose.GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                // The button is disabled on its first click so it cannot start the scene change
                // again.
                popupLose.GetComponentInChildren<Button>().interactable = false;
                GameManager.instance.GoOtherScene("Camp");
            });
            currentState = BattleStates.WAIT;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pays out after a win: clears party effects, grants EXP and money scaled by the party
    /// modifiers, and starts the treasure sequence. The display strings show the bonus, so 100 EXP
    /// with modifier 1.2 shows 120 (+20). Every entry in enemies must be an Enemy for the Cast to
    /// succeed.
    /// </summary>
    public void EndBattle()
    {
        foreach (var p in GameManager.instance.playerManager.Party())
        {
            ForceRemoveStatusEffect(p);
        }

        var totalExp = enemies.Cast<Enemy>().Sum(e => e.EXP);
        var modifiedExp = (int)(totalExp * GameManager.instance.playerManager.PartyEXPModifier);
        var totalExpStr = modifiedExp + " (+" + (modifiedExp - totalExp) + ")";
        playerManager.AddEXP(modifiedExp);

        var totalMoney = enemies.Cast<Enemy>().Sum(e => e.Money);
        var modifiedMoney = (int)(totalMoney * GameManager.instance.playerManager.PartyMoneyModifier);
        var totalMoneyStr = modifiedMoney + " (+" + (modifiedMoney - totalMoney) + ")";
        GameManager.instance.Money += modifiedMoney;

        PrintLog("獲得経験値:" + totalExpStr + " 金:" + totalMoneyStr);

        if (isBoss)
        {
            // Copies the cleared ids into a set; Add returns false if this place was already
            // cleared, so only a first clear updates the list and defeatFirstBossId.
            var bossDefeated = new HashSet<int>(GameManager.instance.clearedPlaceId);
            var isFirstClear = bossDefeated.Add(GameManager.instance.CurrentPlaceId);
            if (isFirstClear)
            {
                GameManager.instance.clearedPlaceId = bossDefeated.ToList();

                defeatFirstBossId = GameManager.instance.CurrentPlaceId;

                // A first clear of place 17 also opens a confirmation whose OK button opens the
                // store page for the running platform.
                if (GameManager.instance.CurrentPlaceId == 17)
                {
                    var confirm = GameManager.instance.Confirmation("ゲームは楽しんでいただけてますか？\n個人で開発しているので、応援レビューが励みになります。");
                    confirm.OK.onClick.AddListener(() =>
                    {
                        if (Application.platform == RuntimePlatform.Android)
                        { // for android
                            Application.OpenURL("market://details?id=YOUR_PACKAGE_NAME");
                        }
                        else if (Application.platform == RuntimePlatform.IPhonePlayer)
                        { // for iphone
                            Application.OpenURL("itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=YOUR_APP_ID&onlyLatestVersion=true&pageNumber=0&sortOrdering=1&type=Purple+Software");
                        }
                    });
                }
            }

            // Bosses always drop treasure and end in the boss result popup; normal fights drop
            // only when FindTreasure succeeds.
            var equip = AddTreasure(ProbabilityCalculator.BossTreasureType());
            StartCoroutine(WaitTreasureOpen(totalExpStr, equip, true));
        }
        else
        {
            Equip equip = null;
            if (FindTreasure())
            {
                equip = AddTreasure(ProbabilityCalculator.NormalTreasureType());
                StartCoroutine(WaitTreasureOpen(totalExpStr, equip));
            }
            else
            {
                StartCoroutine(WaitNoTreasure());
            }
        }
    }

    /// <summary>
    /// Spawns the box in the explore view and records the place's equip of that type in
    /// acquiredEquips for the boss result list.
    /// </summary>
    private Equip AddTreasure(int treasureType)
    {
        ExploreManager.instance.exploreCtrl.CreateTreasureBox(treasureType);

        var equip = GameManager.instance.mapDatabase.TreasureByPlace(GameManager.instance.CurrentPlaceId, treasureType);
        acquiredEquips.Add(equip);
        return equip;
    }

    /// <summary>
    /// Waits, resumes walking and returns to END, the idle state that Encount starts from.
    /// </summary>
    public IEnumerator WaitNoTreasure()
    {
        yield return new WaitForSeconds(WAIT_NOTREASURE / ExploreManager.instance.gameSpeed);

        ExploreManager.instance.Walk();
        currentState = BattleStates.END;
    }

    /// <summary>
    /// Logs and stores the equip after the box-opening wait, then either shows the boss result or
    /// removes the box and resumes walking; the game is saved in both cases.
    /// </summary>
    public IEnumerator WaitTreasureOpen(string totalExp, Equip e, bool isBoss = false)
    {
        yield return new WaitForSeconds(WAIT_TREASUREOPEN + 2.0f / ExploreManager.instance.gameSpeed);

        PrintLog("獲得:" + e.NameWithColor());
        GameManager.instance.inventoryManager.AddEquip(e);

        ExploreManager.instance.SlideinBattleResult(e);

        if (isBoss)
        {
            StartCoroutine(ExploreResult());
        }
        else
        {
            ExploreManager.instance.exploreCtrl.DeleteTreasureBox();
            ExploreManager.instance.Walk();
            currentState = BattleStates.END;
        }

        GameManager.instance.Save(false);
    }

    /// <summary>
    /// Plays a jingle and waits two seconds, not divided by gameSpeed, then fades in the result
    /// popup listing acquiredEquips; its button returns to Camp.
    /// </summary>
    IEnumerator ExploreResult()
    {
        SoundManager.instance.PlaySE("jingle1", 0);
        yield return new WaitForSeconds(2.0f);
        popupBossResult.SetActive(true);
        popupBossResult.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            popupBossResult.SetActive(false);
            GameManager.instance.GoOtherScene("Camp");

        });
        popupBossResult.GetComponent<CanvasGroup>().alpha = 0.0f;
        popupBossResult.GetComponent<CanvasGroup>().DOFade(1.0f, 1.0f);

        bossResultTxt.text = string.Empty;
        foreach (var e in acquiredEquips)
        {
            bossResultTxt.text += e.NameWithColor() + "\n";
        }

        // A story popup is added only when a first clear happened at one of the places in
        // existMessageId.
        if (defeatFirstBossId != 0 && existMessageId.Contains(defeatFirstBossId))
        {
            popupMessage.SetActive(true);
            popupMessage.GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                popupMessage.SetActive(false);
            });
            popupMessage.GetComponent<CanvasGroup>().alpha = 0.0f;
            popupMessage.GetComponent<CanvasGroup>().DOFade(1.0f, 1.0f);


            string message = string.Empty;
            if (defeatFirstBossId == 1)
            {
                message = "一行はキャンプを出て\n近くにある洞窟を目指した\n" +
                "キャンプの周りは魔物がうろつき、\n" +
                "荒廃していた";
            }
            else if (defeatFirstBossId == 17)
            {
                message = "一行は深い洞窟を探索し、\n踏破した\n" +
                      "まだ冒険の旅は続く";
            }
            else if (defeatFirstBossId == 45)
            {
                message = "おぞましい敵を倒した一行の耳元で誰かが囁いた\n" +
                      "*** ラスボス撃破おめでとうございます **\n" +
                      "その時大きな地震が起き、\n" +
                      "超高難易度エリアへの道が開いた";
            }
            else if (defeatFirstBossId == 55)
            {
                message = "残虐な敵を倒した一行の耳元で誰かが囁いた\n" +
                    "*** 裏ボス撃破おめでとうございます ***\n" +
                    "*** ゲームの感想お待ちしております ***";
            }
            messageTxt.text = message;
        }
    }

    public bool FindTreasure()
    {
        // The chance passed to Judge is FIND_TREASURE plus the party drop modifier.
        if (ProbabilityCalculator.Judge(FIND_TREASURE + GameManager.instance.playerManager.PartyDropModifier))
        { // 確率で 痕跡 を発見
            return true;
        }
        return false;
    }


    public void PrintLog(string s)
    {
        battleLogManager.Push(s);
    }

    /// <summary>
    /// Manual skill use from the button is refused while any effect of exactly type Stun is
    /// present, and it follows the same charge rule as JudgeUseSkill. Setting skilled makes
    /// WaitEndTurnAndBattleEnd skip its next delay.
    /// </summary>
    public void ActivateSkill(Character p)
    {
        if (p.statusEffects.Exists(effect => effect.GetType() == typeof(Stun)))
        {
            GameManager.instance.Nortification("スタン中にスキルは使用できません");
            return;
        }

        if (p.ActionNum / p.activeSkill.ActiveTurn > 0)
        {
            CalcDamage(p, DecideTarget(p, LivedOpponents(p), p.activeSkill), p.activeSkill);
            p.ActionNum = 0;
            DisableSkillBtn(p);
            p.skilled = true;
        }
        else
        {
            print("Cant activate skill");
        }
    }

    /// <summary>
    /// Disables and fades out every skill button at once; Start and IsBattleEnd call it.
    /// </summary>
    public void DisableSkillBtn()
    {
        foreach (var b in ExploreManager.instance.skillBtns)
        {
            b.interactable = false;
            b.GetComponent<CanvasGroup>().DOFade(0.0f, 0.5f);
        }
    }

    /// <summary>
    /// Buttons fade over a 0.5 second tween; a character without a skillBtn is skipped.
    /// </summary>
    public void DisableSkillBtn(Character p)
    {
        var btn = p.go.GetComponent<CharacterPersona>().skillBtn;

        if (btn != null)
        {
            btn.interactable = false;
            btn.GetComponent<CanvasGroup>().DOFade(0.0f, 0.5f);
        }
    }

    public void EnableSkillBtn(Character p)
    {
        var btn = p.go.GetComponent<CharacterPersona>().skillBtn;

        if (btn != null)
        {
            btn.interactable = true;
            btn.GetComponent<CanvasGroup>().DOFade(1.0f, 0.5f);
        }
    }
}
