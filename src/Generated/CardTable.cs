/*
 * Supplies fixed game data and runs no logic: the size of a card offer, five rarity weights and
 * colours, four scaling factors, two item-name lists, ten colour themes and sixty-four card
 * definitions, all set by static initializers before first read. Cards point into the other tables
 * by position. Theme values 0 to 9 fit the ten Themes entries, and an item param of 3 picks
 * BookOfBones from SpawnItems. Stamina, Injury and Curse amounts are fractions where 0.01 is one
 * displayed point, so maxStamina add 0.3 is the text's "30 maximum stamina"; mul values are
 * factors, 0.82 meaning 18% less.
 */
using System.Collections.Generic;
namespace CampfireCards.Generated
{
    /// <summary>
    /// Static, so it cannot be instantiated and every member belongs to the class itself. Each
    /// field is const or readonly, which fixes the field's reference but not an array's contents:
    /// an element of RarityWeights or Cards can still be replaced at runtime, and every reader
    /// would see the change for the rest of the process. Where one card has several mods on the
    /// same channel, its text reads them as stacked factors. Card 3 lowers coldRate by 0.7 always
    /// and by another 0.5 on blue ice, which gives 0.7 × 0.5 = 0.35 while both apply.
    /// </summary>
    public static class CardTable
    {
        /// <summary>
        /// Number of cards shown per offer. Card 57's nextOffer param of 2 sits below this value,
        /// which matches its text that the next campfire offers only 2 cards. Being const, the 3 is
        /// copied into the code that reads it when that code is built, so another assembly sees a
        /// new value only after it is rebuilt.
        /// </summary>
        public const int OfferCount = 3;
        /// <summary>
        /// One weight per rarity tier, five in all, matching the five CardRarity names the cards
        /// use: Common, Uncommon, Rare, Legendary and Mythic. The weights total exactly 100, so
        /// under a draw proportional to weight each entry reads as a percent: 3 is a 3% share and
        /// 0.5 is 1 in 200. Editing one weight changes every share. For example, raising 3 to 6
        /// makes the total 103 and gives that tier 6/103, about 5.8%. Keep the length equal to
        /// RarityColors so that one rarity index fits both arrays.
        /// </summary>
        public static readonly float[] RarityWeights = {50f,30f,16.5f,3f,0.5f};
        /// <summary>
        /// Four factors, each exactly 1, so multiplying any value by any of them leaves it
        /// unchanged; an index used with this array must stay within 0 to 3.
        /// </summary>
        public static readonly float[] DifficultyStrength = {1f,1f,1f,1f};
        /// <summary>
        /// Five colours, each given as four float components on a 0 to 1 scale, with the fourth
        /// component 1 in every entry. The count matches RarityWeights, five each, so a rarity
        /// position that is valid for one array is valid for the other. Adding a tier to one list
        /// without the other would leave an index with no colour or no weight.
        /// </summary>
        public static readonly Rgba[] RarityColors = {new Rgba(0.62f,0.62f,0.62f,1f),new Rgba(0.36f,0.8f,0.36f,1f),new Rgba(0.4f,0.63f,1f,1f),new Rgba(0.76f,0.5f,1f,1f),new Rgba(1f,0.8f,0.22f,1f)};
        /// <summary>
        /// Item names kept as exact strings, including the hyphen in Cure-All and the space in the
        /// last entry. Card params index this list by position using float values. Card 31's item
        /// of 3 selects BookOfBones, matching its "Book of Bones" text, and card 39's item of 1
        /// selects Bandages, matching "Get a bandage". Inserting or reordering names shifts what
        /// those params select, so existing positions need to stay where they are.
        /// </summary>
        public static readonly string[] SpawnItems = {"RopeSpool","Bandages","BalloonBunch","BookOfBones","Cure-All","Bugle_Magic","PandorasBox","Lantern_Faerie","Bugle_Scoutmaster Variant"};
        /// <summary>
        /// Holds the same five strings as SpawnItems positions 4 to 8, in the same order, but as a
        /// separate array, so an edit to one list does not carry over to the other. Card 38's text
        /// grants a mythic item of the player's choice. Its MythicChoice ability carries no params,
        /// so the card holds no index into either list.
        /// </summary>
        public static readonly string[] MythicItems = {"Cure-All","Bugle_Magic","PandorasBox","Lantern_Faerie","Bugle_Scoutmaster Variant"};
        /// <summary>
        /// Ten themes, each a string Id plus frame, background and accent colours; every Bg
        /// component is at most 0.2, darker than its Frame and Accent. Cards store Theme as an
        /// integer from 0 to 9 rather than the Id, so each entry's position matters. Every card in
        /// a category shares one theme: mutation 0 (ember), stamina 1 (pine), environment 2
        /// (glacier), wildcard 3 (dusk), inventory 4 (sun), climbing 5 (stone), survival 7 (berry),
        /// team 8 (sky) and mythic 9 (gold). Reordering this array would recolour whole categories
        /// at once.
        /// </summary>
        public static readonly ThemeDef[] Themes = {
            new ThemeDef{Id="ember",Frame=new Rgba(0.93f,0.47f,0.22f,1f),Bg=new Rgba(0.2f,0.08f,0.04f,1f),Accent=new Rgba(1f,0.8f,0.45f,1f)},
            new ThemeDef{Id="pine",Frame=new Rgba(0.38f,0.72f,0.4f,1f),Bg=new Rgba(0.05f,0.14f,0.07f,1f),Accent=new Rgba(0.75f,0.95f,0.65f,1f)},
            new ThemeDef{Id="glacier",Frame=new Rgba(0.47f,0.79f,0.95f,1f),Bg=new Rgba(0.04f,0.11f,0.17f,1f),Accent=new Rgba(0.85f,0.96f,1f,1f)},
            new ThemeDef{Id="dusk",Frame=new Rgba(0.63f,0.47f,0.9f,1f),Bg=new Rgba(0.1f,0.06f,0.18f,1f),Accent=new Rgba(0.9f,0.8f,1f,1f)},
            new ThemeDef{Id="sun",Frame=new Rgba(0.97f,0.8f,0.32f,1f),Bg=new Rgba(0.19f,0.14f,0.04f,1f),Accent=new Rgba(1f,0.95f,0.7f,1f)},
            new ThemeDef{Id="stone",Frame=new Rgba(0.7f,0.7f,0.68f,1f),Bg=new Rgba(0.12f,0.12f,0.12f,1f),Accent=new Rgba(0.92f,0.92f,0.9f,1f)},
            new ThemeDef{Id="spore",Frame=new Rgba(0.72f,0.86f,0.32f,1f),Bg=new Rgba(0.1f,0.14f,0.04f,1f),Accent=new Rgba(0.92f,1f,0.65f,1f)},
            new ThemeDef{Id="berry",Frame=new Rgba(0.92f,0.4f,0.56f,1f),Bg=new Rgba(0.18f,0.05f,0.1f,1f),Accent=new Rgba(1f,0.78f,0.86f,1f)},
            new ThemeDef{Id="sky",Frame=new Rgba(0.56f,0.66f,1f,1f),Bg=new Rgba(0.06f,0.08f,0.2f,1f),Accent=new Rgba(0.86f,0.9f,1f,1f)},
            new ThemeDef{Id="gold",Frame=new Rgba(1f,0.82f,0.3f,1f),Bg=new Rgba(0.2f,0.13f,0.03f,1f),Accent=new Rgba(1f,0.95f,0.7f,1f)},
        };
        /// <summary>
        /// Sixty-four cards, with Id running 1 to 64 in array order, so each card sits at index Id
        /// − 1; Mods and Params are built on every card and left empty where unused. DrawsCards is
        /// set only on cards 40 and 57, both with bonusCards 2, and MultiplayerOnly only on team
        /// cards 41 to 48. Ability tuning mirrors the texts. Card 54 defers 0.75 of a fall's Injury
        /// and keeps 0.8 of that, so 0.25 lands now and 0.6 after its 20s delay, 0.85 in all, which
        /// is the "15% less" it states. Radius params of 8 and 15 match the metres given in the
        /// aura texts.
        /// </summary>
        public static readonly CardDef[] Cards = new CardDef[]
        {
            new CardDef{Id=1,Key="GeckoGrip",Name="Piton Fingers",Rarity=CardRarity.Common,Category="climbing",Type="Passive",Positive="Climbing uses 18% less stamina.",Negative="Sprinting uses 10% more stamina.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.climbStamina,Op=ModOp.mul,Value=0.82f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.sprintStamina,Op=ModOp.mul,Value=1.1f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=5,Art=8},
            new CardDef{Id=2,Key="MountainGoat",Name="Mini Scout Cannon",Rarity=CardRarity.Common,Category="climbing",Type="Passive",Positive="Jump 30% higher.",Negative="Take 5% more fall Injury.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.jumpHeight,Op=ModOp.mul,Value=1.3f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.fallInjury,Op=ModOp.mul,Value=1.05f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=5,Art=0},
            new CardDef{Id=3,Key="Surefooted",Name="To The Bone",Rarity=CardRarity.Common,Category="climbing",Type="Passive",Positive="Cold builds 30% slower, and another 50% slower while climbing blue ice.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.coldRate,Op=ModOp.mul,Value=0.7f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.coldRate,Op=ModOp.mul,Value=0.5f,When=Condition.climbingColdSurface,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=5,Art=3},
            new CardDef{Id=4,Key="OverhangArtist",Name="Pitonless Pit Stop",Rarity=CardRarity.Legendary,Category="climbing",Type="Conditional passive",Positive="Hang still on a wall to recover 7.5 stamina per second.",Negative="Climb 10% slower.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.climbSpeed,Op=ModOp.mul,Value=0.9f,When=Condition.always,Target=ModTarget.self}},
                Ability="OverhangRegen",Params=new Dictionary<string,float>{{"regenPerSecond",0.075f}},Theme=5,Art=8},
            new CardDef{Id=5,Key="SecondSpring",Name="Bing Double Boing",Rarity=CardRarity.Rare,Category="climbing",Type="Active movement ability",Positive="Jump again in mid-air for a double jump. Cooldown: 15s.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="SecondSpring",Params=new Dictionary<string,float>{{"cooldown",15f}},Theme=5,Art=2},
            new CardDef{Id=6,Key="FastFingers",Name="Energy Drink Overdose",Rarity=CardRarity.Uncommon,Category="climbing",Type="Passive",Positive="Climb 30% faster.",Negative="Climbing uses 10% more stamina.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.climbSpeed,Op=ModOp.mul,Value=1.3f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.climbStamina,Op=ModOp.mul,Value=1.1f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=5,Art=8},
            new CardDef{Id=7,Key="Featherfall",Name="Tendiefoot",Rarity=CardRarity.Common,Category="climbing",Type="Passive",Positive="Take 25% less fall Injury.",Negative="Dynamite deals 50% more Injury.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.fallInjury,Op=ModOp.mul,Value=0.75f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.dynamiteInjury,Op=ModOp.mul,Value=1.5f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=5,Art=10},
            new CardDef{Id=8,Key="LedgeDancer",Name="Daddy Long Arms",Rarity=CardRarity.Uncommon,Category="climbing",Type="Passive",Positive="Grab walls from 40% farther away.",Negative="All stamina costs are 5% higher.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.grabReach,Op=ModOp.mul,Value=1.4f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.staminaUsage,Op=ModOp.mul,Value=1.05f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=5,Art=8},
            new CardDef{Id=9,Key="DeepLungs",Name="Cookie Addiction",Rarity=CardRarity.Rare,Category="stamina",Type="Passive",Positive="Gain 30 maximum stamina.",Negative="Hunger builds 15% faster.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.maxStamina,Op=ModOp.add,Value=0.3f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.hungerRate,Op=ModOp.mul,Value=1.15f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=1,Art=7},
            new CardDef{Id=10,Key="SecondWind",Name="Nic of Time",Rarity=CardRarity.Common,Category="stamina",Type="Manually activated ability",Positive="Press {key} to recover 30 stamina. Cooldown: 5 min.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="SecondWind",Params=new Dictionary<string,float>{{"restore",0.3f},{"cooldown",300f}},Theme=1,Art=9},
            new CardDef{Id=11,Key="MarathonLegs",Name="Leg Day Skip",Rarity=CardRarity.Common,Category="stamina",Type="Passive",Positive="Sprinting uses 30% less stamina.",Negative="You get hungry 10% faster.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.sprintStamina,Op=ModOp.mul,Value=0.7f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.hungerRate,Op=ModOp.mul,Value=1.1f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=1,Art=7},
            new CardDef{Id=12,Key="QuickRecovery",Name="HOOOOLLLD",Rarity=CardRarity.Common,Category="stamina",Type="Conditional passive",Positive="Hanging still on a wall costs almost no stamina, and you slip and slide 40% less.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.slipForce,Op=ModOp.mul,Value=0.6f,When=Condition.always,Target=ModTarget.self}},
                Ability="HoldRefund",Params=new Dictionary<string,float>{{"refund",1f}},Theme=1,Art=7},
            new CardDef{Id=13,Key="QuietBreathing",Name="Meditation",Rarity=CardRarity.Uncommon,Category="stamina",Type="Conditional passive",Positive="Crouch and stay still for 3s to gain a full bar of yellow stamina. Once per biome.",Negative="",Flavor="You're already crouched. Take a breather.",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="Meditation",Params=new Dictionary<string,float>{{"hold",3f},{"bonus",1f}},Theme=1,Art=7},
            new CardDef{Id=14,Key="CardioTax",Name="I'm getting Scoutmastered",Rarity=CardRarity.Uncommon,Category="stamina",Type="Passive",Positive="Sprint 35% faster.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.sprintSpeed,Op=ModOp.mul,Value=1.35f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=1,Art=7},
            new CardDef{Id=15,Key="PulseClimber",Name="Endurance Badge",Rarity=CardRarity.Uncommon,Category="stamina",Type="Cyclic conditional passive",Positive="Climb for 2s straight: climbing uses 40% less stamina for the next 3.5s.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.climbStamina,Op=ModOp.mul,Value=0.6f,When=Condition.pulseActive,Target=ModTarget.self}},
                Ability="PulseClimber",Params=new Dictionary<string,float>{{"buildup",2f},{"boost",3.5f}},Theme=1,Art=8},
            new CardDef{Id=16,Key="HalfTank",Name="Campfire++",Rarity=CardRarity.Common,Category="stamina",Type="Campfire-triggered passive",Positive="Each new campfire clears your Hunger.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="CampfireMeal",Params=new Dictionary<string,float>(),Theme=1,Art=1},
            new CardDef{Id=17,Key="DesertBlood",Name="Cool, Calm, and Collected.",Rarity=CardRarity.Common,Category="environment",Type="Passive",Positive="Heat builds 70% slower, and you get drowsy 30% slower.",Negative="Cold builds 10% faster.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.heatRate,Op=ModOp.mul,Value=0.3f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.drowsyRate,Op=ModOp.mul,Value=0.7f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.coldRate,Op=ModOp.mul,Value=1.1f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=2,Art=6},
            new CardDef{Id=18,Key="WinterCoat",Name="Just hot.",Rarity=CardRarity.Common,Category="environment",Type="Passive",Positive="Cold builds 70% slower, and huddling warms you 30% more.",Negative="Heat builds 10% faster.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.coldRate,Op=ModOp.mul,Value=0.3f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.huddleStrength,Op=ModOp.mul,Value=1.3f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.heatRate,Op=ModOp.mul,Value=1.1f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=2,Art=4},
            new CardDef{Id=19,Key="VenomAntibodies",Name="Antidote Enthusiast",Rarity=CardRarity.Uncommon,Category="environment",Type="Passive",Positive="Poison builds 70% slower and wears off 50% faster.",Negative="Heat and Cold build 10% faster.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.poisonRate,Op=ModOp.mul,Value=0.3f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.poisonDecay,Op=ModOp.mul,Value=1.5f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.heatRate,Op=ModOp.mul,Value=1.1f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.coldRate,Op=ModOp.mul,Value=1.1f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=2,Art=5},
            new CardDef{Id=20,Key="SporeLungs",Name="ROOTS Survivor",Rarity=CardRarity.Uncommon,Category="environment",Type="Passive",Positive="Spores build 80% slower, and Poison 45% slower.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.sporesRate,Op=ModOp.mul,Value=0.2f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.poisonRate,Op=ModOp.mul,Value=0.55f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=2,Art=5},
            new CardDef{Id=21,Key="Thornbreaker",Name="Almost Climbable Cactus",Rarity=CardRarity.Common,Category="environment",Type="Passive",Positive="Thorns hurt 80% less, and can be removed 50% faster.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.thornsRate,Op=ModOp.mul,Value=0.2f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.thornRemovalTime,Op=ModOp.mul,Value=0.5f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=2,Art=3},
            new CardDef{Id=22,Key="HeatShedding",Name="Aloe",Rarity=CardRarity.Common,Category="environment",Type="Conditional passive",Positive="Heat wears off 150% faster.",Negative="Heat builds 5% faster.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.heatDecay,Op=ModOp.mul,Value=2.5f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.heatRate,Op=ModOp.mul,Value=1.05f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=2,Art=6},
            new CardDef{Id=23,Key="Frostwalker",Name="Heat Pack",Rarity=CardRarity.Common,Category="environment",Type="Conditional passive",Positive="Cold wears off 150% faster.",Negative="Cold builds 5% faster.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.coldDecay,Op=ModOp.mul,Value=2.5f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.coldRate,Op=ModOp.mul,Value=1.05f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=2,Art=4},
            new CardDef{Id=24,Key="ToxicAdaptation",Name="Fartberry Fitness",Rarity=CardRarity.Uncommon,Category="environment",Type="Conditional passive",Positive="Poison that builds up over time (gas, venom, vile food) doesn't affect you.",Negative="Instant poison hits hurt 20% more.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="GasImmunity",Params=new Dictionary<string,float>{{"gasThreshold",0.02f},{"hit",1.2f}},Theme=2,Art=5},
            new CardDef{Id=25,Key="BonePlating",Name="Bing Boing",Rarity=CardRarity.Common,Category="survival",Type="Passive",Positive="Every 5 min alive: a random 20s burst of Infinite Stamina, Invincibility or Low Gravity.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="MushroomCycle",Params=new Dictionary<string,float>{{"interval",300f},{"duration",20f},{"lowGravity",3f}},Theme=7,Art=3},
            new CardDef{Id=26,Key="EfficientMedic",Name="GadgetGwen",Rarity=CardRarity.Uncommon,Category="survival",Type="Passive",Positive="Reduces fall damage by 20% and every bandage in your inventory reduces it by 20% more. (Limit 3)",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="BandageBrace",Params=new Dictionary<string,float>{{"base",0.2f},{"perBandage",0.2f},{"limit",3f}},Theme=7,Art=13},
            new CardDef{Id=27,Key="PainEngine",Name="Walk It Off",Rarity=CardRarity.Rare,Category="survival",Type="Conditional passive",Positive="At 20+ Injury, climbing and sprinting use 35% less stamina.",Negative="Take 5% more Injury.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.climbStamina,Op=ModOp.mul,Value=0.65f,When=Condition.injury20,Target=ModTarget.self},new ModDef{Channel=Channel.sprintStamina,Op=ModOp.mul,Value=0.65f,When=Condition.injury20,Target=ModTarget.self},new ModDef{Channel=Channel.allInjury,Op=ModOp.mul,Value=1.05f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=7,Art=1},
            new CardDef{Id=28,Key="EmergencyPurge",Name="Discount Cure-All",Rarity=CardRarity.Common,Category="survival",Type="Manually activated ability",Positive="Press {key} at 25+ Poison, Spores or Drowsy to remove 25 from the highest. Once per biome.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="EmergencyPurge",Params=new Dictionary<string,float>{{"threshold",0.25f},{"remove",0.25f}},Theme=7,Art=13},
            new CardDef{Id=29,Key="PhoenixClause",Name="BingBong Parachute",Rarity=CardRarity.Rare,Category="survival",Type="Automatic revival",Positive="Once per run, cancel a fatal fall and return to safe ground.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="PhoenixClause",Params=new Dictionary<string,float>(),Theme=7,Art=1},
            new CardDef{Id=30,Key="IronStomach",Name="Perma-Cooking",Rarity=CardRarity.Common,Category="survival",Type="Consumption-triggered passive",Positive="Food removes 25% more Hunger.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.foodHunger,Op=ModOp.mul,Value=1.25f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=7,Art=12},
            new CardDef{Id=31,Key="CurseBargain",Name="Book of Broken Bones",Rarity=CardRarity.Uncommon,Category="survival",Type="Passive",Positive="You receive a Book of Bones right now.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="BoneBook",Params=new Dictionary<string,float>{{"item",3f}},Theme=7,Art=9},
            new CardDef{Id=32,Key="CleansingRitual",Name="Mini Tenacity",Rarity=CardRarity.Rare,Category="survival",Type="Item-use triggered",Positive="Medical and food items also remove a random amount from your highest other negative status.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="CleansingRitual",Params=new Dictionary<string,float>{{"min",0.025f},{"max",0.125f}},Theme=7,Art=13},
            new CardDef{Id=33,Key="PackRat",Name="Bing Bong's Baggage",Rarity=CardRarity.Rare,Category="inventory",Type="Passive",Positive="All carried weight is 60% lighter, including backpacks and scouts.",Negative="Your third pocket cannot hold new items.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.totalWeight,Op=ModOp.mul,Value=0.4f,When=Condition.always,Target=ModTarget.self}},
                Ability="PocketTradeoff",Params=new Dictionary<string,float>(),Theme=4,Art=11},
            new CardDef{Id=34,Key="Ultralight",Name="Carry-On Only",Rarity=CardRarity.Common,Category="inventory",Type="Passive",Positive="Held items weigh 45% less.",Negative="Backpack contents weigh 5% more.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.heldItemWeight,Op=ModOp.mul,Value=0.55f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.backpackItemWeight,Op=ModOp.mul,Value=1.05f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=4,Art=10},
            new CardDef{Id=35,Key="OneHandedScout",Name="Super Idol Hands",Rarity=CardRarity.Uncommon,Category="inventory",Type="Passive",Positive="Held items weigh 65% less.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.heldItemWeight,Op=ModOp.mul,Value=0.35f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=4,Art=11},
            new CardDef{Id=36,Key="LuckyLunch",Name="Cook It, Keep It",Rarity=CardRarity.Uncommon,Category="inventory",Type="Consumption-triggered",Positive="Cooked food fills you up 40% more, and once per biome your first cooked meal is not consumed.",Negative="Uncooked food removes 15% less Hunger.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.cookedFoodHunger,Op=ModOp.mul,Value=1.4f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.uncookedFoodHunger,Op=ModOp.mul,Value=0.85f,When=Condition.always,Target=ModTarget.self}},
                Ability="LuckyLunch",Params=new Dictionary<string,float>(),Theme=4,Art=12},
            new CardDef{Id=37,Key="CampChef",Name="Cooked",Rarity=CardRarity.Uncommon,Category="inventory",Type="Consumption-triggered passive",Positive="Cooked food removes 60% more Hunger.",Negative="Eating uncooked food adds 5 Poison.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.cookedFoodHunger,Op=ModOp.mul,Value=1.6f,When=Condition.always,Target=ModTarget.self}},
                Ability="CampChef",Params=new Dictionary<string,float>{{"poison",0.05f}},Theme=4,Art=1},
            new CardDef{Id=38,Key="RopeBaron",Name="Balright",Rarity=CardRarity.Rare,Category="inventory",Type="Campfire-triggered",Positive="Get a mythic item (of your choice) at the next campfire. Once per run.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="MythicChoice",Params=new Dictionary<string,float>(),Theme=4,Art=8},
            new CardDef{Id=39,Key="SupplyScout",Name="Scoutmaster's Care Package",Rarity=CardRarity.Uncommon,Category="inventory",Type="Campfire-triggered",Positive="Get a bandage, random food item, and a random item at each new campfire after picking this card.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="CampfireSpawn",Params=new Dictionary<string,float>{{"item",1f}},Theme=4,Art=13},
            new CardDef{Id=40,Key="DoubleDeal",Name="Clown Luggage Special",Rarity=CardRarity.Legendary,Category="inventory",Type="One-time acquisition",Positive="Immediately gain 2 random bonus cards right now.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=true,
                Mods=new ModDef[]{},
                Ability="DoubleDeal",Params=new Dictionary<string,float>{{"bonusCards",2f}},Theme=4,Art=9},
            new CardDef{Id=41,Key="BelayBuddy",Name="Rule Zero",Rarity=CardRarity.Rare,Category="team",Type="Proximity aura",Positive="You and teammates within 8 m use 20% less climbing stamina.",Negative="With no teammate within 8 m, climbing uses 5% more stamina.",Flavor="",MultiplayerOnly=true,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.climbStamina,Op=ModOp.mul,Value=0.8f,When=Condition.always,Target=ModTarget.team},new ModDef{Channel=Channel.climbStamina,Op=ModOp.mul,Value=0.8f,When=Condition.teammateNear,Target=ModTarget.self},new ModDef{Channel=Channel.climbStamina,Op=ModOp.mul,Value=1.05f,When=Condition.noTeammateNear,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>{{"radius",8f}},Theme=8,Art=8},
            new CardDef{Id=42,Key="FieldMedic",Name="First Aid Badge",Rarity=CardRarity.Uncommon,Category="team",Type="Passive",Positive="Healing items used on teammates and yourself remove 100% more Injury.",Negative="",Flavor="",MultiplayerOnly=true,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.healGiven,Op=ModOp.mul,Value=2f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.healSelfUse,Op=ModOp.mul,Value=2f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=8,Art=13},
            new CardDef{Id=43,Key="RescueHarness",Name="Carry-On Scout",Rarity=CardRarity.Common,Category="team",Type="Passive",Positive="Carried scouts weigh 75% less, and you pull teammates up from 20% farther away.",Negative="",Flavor="",MultiplayerOnly=true,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.carryScoutWeight,Op=ModOp.mul,Value=0.25f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.helpReach,Op=ModOp.mul,Value=1.2f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=8,Art=8},
            new CardDef{Id=44,Key="HeatHuddle",Name="Ascent 5+",Rarity=CardRarity.Common,Category="team",Type="Conditional passive",Positive="Huddling warms you 75% more, from farther away, and you get cold 20% slower.",Negative="",Flavor="",MultiplayerOnly=true,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.huddleStrength,Op=ModOp.mul,Value=1.75f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.coldRate,Op=ModOp.mul,Value=0.8f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=8,Art=1},
            new CardDef{Id=45,Key="HerosArrival",Name="Otto-Matic Clutch",Rarity=CardRarity.Uncommon,Category="team",Type="Revival-triggered",Positive="First teammate revive by feeding or statue each biome: both gain a full bar of yellow stamina.",Negative="",Flavor="",MultiplayerOnly=true,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="HerosArrival",Params=new Dictionary<string,float>{{"bonus",1f}},Theme=8,Art=9},
            new CardDef{Id=46,Key="LongArm",Name="You're alright, you're alright",Rarity=CardRarity.Common,Category="team",Type="Passive",Positive="Pull teammates up from 40% farther away.",Negative="Starting a pull costs a base 5 stamina, once per continuous reach.",Flavor="",MultiplayerOnly=true,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.helpReach,Op=ModOp.mul,Value=1.4f,When=Condition.always,Target=ModTarget.self}},
                Ability="HelpCost",Params=new Dictionary<string,float>{{"stamina",0.05f}},Theme=8,Art=8},
            new CardDef{Id=47,Key="SharedBurden",Name="Take One for the Troop",Rarity=CardRarity.Rare,Category="team",Type="Proximity aura",Positive="Teammates within 8 m take 50% less Injury.",Negative="You take a tiny amount of the prevented Injury, up to 5 per hit.",Flavor="",MultiplayerOnly=true,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.allInjury,Op=ModOp.mul,Value=0.5f,When=Condition.always,Target=ModTarget.team}},
                Ability="SharedBurden",Params=new Dictionary<string,float>{{"radius",8f},{"absorb",0.1f},{"cap",0.05f}},Theme=8,Art=3},
            new CardDef{Id=48,Key="CampChoir",Name="Friendship Bugles",Rarity=CardRarity.Uncommon,Category="team",Type="Proximity aura",Positive="You and teammates within 8 m gain 10 maximum stamina.",Negative="",Flavor="",MultiplayerOnly=true,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.maxStamina,Op=ModOp.add,Value=0.1f,When=Condition.always,Target=ModTarget.team},new ModDef{Channel=Channel.maxStamina,Op=ModOp.add,Value=0.1f,When=Condition.teammateNear,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>{{"radius",8f}},Theme=8,Art=1},
            new CardDef{Id=49,Key="RocketAnkles",Name="Scout Cannon Legs",Rarity=CardRarity.Rare,Category="mutation",Type="Passive",Positive="Sprint 35% faster and jump 25% higher.",Negative="Take 25% more fall Injury.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.sprintSpeed,Op=ModOp.mul,Value=1.35f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.jumpHeight,Op=ModOp.mul,Value=1.25f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.fallInjury,Op=ModOp.mul,Value=1.25f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=0,Art=2},
            new CardDef{Id=50,Key="CursedCrown",Name="Crown of Bad Decisions",Rarity=CardRarity.Common,Category="mutation",Type="Acquisition and campfire triggered",Positive="Gain a full bar of yellow stamina now, then again at each later campfire.",Negative="Gain 3 Curse now, then 1 at each later campfire, up to 5 total.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="CursedCrown",Params=new Dictionary<string,float>{{"bonusNow",1f},{"bonusFire",1f},{"curseNow",0.03f},{"curseFire",0.01f},{"curseBudget",0.05f}},Theme=0,Art=9},
            new CardDef{Id=51,Key="LoadedDice",Name="Pandora's HotPocket",Rarity=CardRarity.Uncommon,Category="mutation",Type="Random biome-triggered passive",Positive="Inventory items weigh 25% less, and you gain 37.5 yellow stamina at each new biome.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.itemWeight,Op=ModOp.mul,Value=0.75f,When=Condition.always,Target=ModTarget.self}},
                Ability="LoadedDice",Params=new Dictionary<string,float>{{"chance",1f},{"bonus",0.375f}},Theme=0,Art=11},
            new CardDef{Id=52,Key="BloodBattery",Name="Bootleg Scoutmaster Bugle",Rarity=CardRarity.Rare,Category="mutation",Type="Manually activated ability",Positive="Press {key} to gain a full bar of yellow stamina. Once per biome.",Negative="Each use adds 15 Injury.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="BloodBattery",Params=new Dictionary<string,float>{{"bonus",1f},{"injury",0.15f}},Theme=0,Art=5},
            new CardDef{Id=53,Key="MomentumFiend",Name="Big Lollipop Crash",Rarity=CardRarity.Common,Category="mutation",Type="Conditional passive",Positive="Sprint for 2s to move 30% faster until you stop.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.sprintSpeed,Op=ModOp.mul,Value=1.3f,When=Condition.momentumActive,Target=ModTarget.self}},
                Ability="MomentumFiend",Params=new Dictionary<string,float>{{"buildup",2f}},Theme=0,Art=7},
            new CardDef{Id=54,Key="DelayedConsequences",Name="Piton Payment Plan",Rarity=CardRarity.Uncommon,Category="mutation",Type="Delayed damage",Positive="Take 25% of a fall's Injury now and 60% after 20s: 15% less in total.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="DelayedConsequences",Params=new Dictionary<string,float>{{"defer",0.75f},{"delay",20f},{"keep",0.8f}},Theme=0,Art=10},
            new CardDef{Id=55,Key="GlassHeart",Name="Glass Scout Cannon",Rarity=CardRarity.Rare,Category="mutation",Type="Passive",Positive="Gain 40 maximum stamina.",Negative="Take 25% more Injury.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.maxStamina,Op=ModOp.add,Value=0.4f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.allInjury,Op=ModOp.mul,Value=1.25f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=0,Art=3},
            new CardDef{Id=56,Key="PacklessNomad",Name="Baggage Claim Escapee",Rarity=CardRarity.Uncommon,Category="mutation",Type="Equipment-conditional passive",Positive="Without a backpack: sprint 30% faster and jump 20% higher.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.sprintSpeed,Op=ModOp.mul,Value=1.3f,When=Condition.noBackpack,Target=ModTarget.self},new ModDef{Channel=Channel.jumpHeight,Op=ModOp.mul,Value=1.2f,When=Condition.noBackpack,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=0,Art=2},
            new CardDef{Id=57,Key="DoubleDown",Name="Scout's Dishonor",Rarity=CardRarity.Rare,Category="wildcard",Type="One-time acquisition",Positive="Immediately gain 2 random bonus cards, Common to Rare.",Negative="Gain 5 Curse. Your next campfire offers only 2 cards.",Flavor="",MultiplayerOnly=false,DrawsCards=true,
                Mods=new ModDef[]{},
                Ability="DoubleDown",Params=new Dictionary<string,float>{{"bonusCards",2f},{"curse",0.05f},{"nextOffer",2f}},Theme=3,Art=9},
            new CardDef{Id=58,Key="ScavengersInstinct",Name="TSA",Rarity=CardRarity.Legendary,Category="wildcard",Type="Held proximity visualization",Positive="Hold {key} to mark food / luggage / other items within 56 m, even through terrain.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="ScavengersInstinct",Params=new Dictionary<string,float>{{"radius",56f}},Theme=3,Art=6},
            new CardDef{Id=59,Key="HungryHands",Name="Medicinal Munchies",Rarity=CardRarity.Common,Category="wildcard",Type="Consumption-triggered",Positive="At 20+ Injury, eating food heals 7.5 health.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="HungryHands",Params=new Dictionary<string,float>{{"threshold",0.2f},{"heal",0.075f}},Theme=3,Art=12},
            new CardDef{Id=60,Key="SafetyNet",Name="Budget Checkpoint Flag",Rarity=CardRarity.Legendary,Category="wildcard",Type="Manually placed revival anchor",Positive="Press {key} on flat ground: your next pass-out revives you here. Once per biome.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new ModDef[]{},
                Ability="SafetyNet",Params=new Dictionary<string,float>{{"injury",0f}},Theme=3,Art=3},
            new CardDef{Id=61,Key="Stoneblood",Name="Petrify Procrastination",Rarity=CardRarity.Common,Category="wildcard",Type="Passive",Positive="Petrification builds 50% slower.",Negative="",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.petrifyRate,Op=ModOp.mul,Value=0.5f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=3,Art=11},
            new CardDef{Id=62,Key="MountainsBargain",Name="Fine Print",Rarity=CardRarity.Rare,Category="wildcard",Type="Acquisition-triggered",Positive="Sacrifice one of your cards to gain 35 (MORE) maximum stamina.",Negative="Gain 5 Curse when the sacrifice is made.",Flavor="",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.maxStamina,Op=ModOp.add,Value=0.35f,When=Condition.always,Target=ModTarget.self}},
                Ability="MountainsBargain",Params=new Dictionary<string,float>{{"curse",0.05f}},Theme=3,Art=0},
            new CardDef{Id=63,Key="MountainsHeir",Name="Scoutmaster",Rarity=CardRarity.Mythic,Category="mythic",Type="Permanent Mythic passive",Positive="Climbing costs no stamina and falls cause no Injury. Sprint 25% faster.",Negative="",Flavor="The mountain no longer challenges you. It obeys you.",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.climbStamina,Op=ModOp.set,Value=0f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.fallInjury,Op=ModOp.set,Value=0f,When=Condition.always,Target=ModTarget.self},new ModDef{Channel=Channel.sprintSpeed,Op=ModOp.mul,Value=1.25f,When=Condition.always,Target=ModTarget.self}},
                Ability="",Params=new Dictionary<string,float>(),Theme=9,Art=0},
            new CardDef{Id=64,Key="EternalCampfire",Name="The Eternal Campfire",Rarity=CardRarity.Mythic,Category="mythic",Type="Permanent Mythic team aura",Positive="You and scouts within 15 m: maximum stamina +35; Injury and status buildup -60%. Share 1 auto-revive on death per biome.",Negative="",Flavor="Where you stand, no Scout is left behind.",MultiplayerOnly=false,DrawsCards=false,
                Mods=new[]{new ModDef{Channel=Channel.maxStamina,Op=ModOp.add,Value=0.35f,When=Condition.always,Target=ModTarget.teamAndSelf},new ModDef{Channel=Channel.allInjury,Op=ModOp.mul,Value=0.4f,When=Condition.always,Target=ModTarget.teamAndSelf},new ModDef{Channel=Channel.negativeStatusRate,Op=ModOp.mul,Value=0.4f,When=Condition.always,Target=ModTarget.teamAndSelf}},
                Ability="EternalCampfire",Params=new Dictionary<string,float>{{"radius",15f},{"injury",0.4f},{"stamina",0.5f}},Theme=9,Art=1},
        };
    }
}
