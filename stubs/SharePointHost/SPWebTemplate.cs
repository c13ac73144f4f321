// Stand-in for a web template a SharePoint server offers (what its web templates call answers):
// its name (e.g. STS#0), its title, the language it is offered in, and whether it is hidden
// from the site creation page (such a template can still be the one an existing site was made from).
namespace SharePointHost
{
    public class SPWebTemplate
    {
        public SPWebTemplate(string name, string title, uint lcid = 1033, bool isHidden = false)
        {
            Name = name;
            Title = title;
            Lcid = lcid;
            IsHidden = isHidden;
        }

        public string Name { get; }
        public string Title { get; }
        public uint Lcid { get; }
        public bool IsHidden { get; }
    }
}
