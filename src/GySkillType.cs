/// <summary>
/// 技能类型 - 消除块的种类；前五种是投向敌人的技能，Meat恢复健康，Shield增加护盾
/// </summary>
public enum GySkillType
{
    Hurricane,
    Bomb,
    Stone,
    Fire,
    Water,
    Meat,
    Shield
}
