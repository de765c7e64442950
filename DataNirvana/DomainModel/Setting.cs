/*
 * One numbered, named integer setting; the empty constructor and settable properties let a JSON
 * reader fill it.
 */
namespace DataNirvana.DomainModel
{
    public class Setting
    {
        public Setting()
        {
        }

        public Setting(int id, string name, int settingValue)
        {
            ID = id;
            Name = name;
            SettingValue = settingValue;
        }

        public int ID { get; set; }

        public string Name { get; set; }

        public int SettingValue { get; set; }
    }
}
