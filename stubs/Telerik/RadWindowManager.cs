// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// Holds the RadWindows of a page (markup &lt;Windows&gt;) and supplies the client functions
	/// radopen(url, name), GetRadWindowManager() and the window object (see RadWindow).
	/// </summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class RadWindowManager : WebControl
	{
		private readonly RadWindowCollection windows;

		public RadWindowManager() : base(HtmlTextWriterTag.Span)
		{
			windows = new RadWindowCollection(this);
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public RadWindowCollection Windows
		{
			get { return windows; }
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null)
				RegisterScript(Page);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			foreach (Control window in Controls)
				window.RenderControl(writer);
		}

		internal static void RegisterScript(Page page)
		{
			page.ClientScript.RegisterClientScriptBlock(typeof(RadWindowManager), "RadWindow", Script, true);
		}

		private const string Script = @"
var RadWindowDefinitions={};
function RadWindowDefine(d){ RadWindowDefinitions[d.name]=d; }
function RadWindowObject(d,url){
 var w=this; this.Argument=null; this.BrowserWindow=window; this.Name=d.name; this._d=d;
 var o=document.createElement('div'); o.className='RadWindowOverlay';
 o.style.cssText='position:fixed;left:0;top:0;right:0;bottom:0;z-index:9000;'+(d.modal?'background:rgba(0,0,0,0.3);':'pointer-events:none;');
 var b=document.createElement('div'); b.className='RadWindow';
 b.style.cssText='position:fixed;z-index:9001;background:#fff;border:1px solid #888;box-shadow:0 2px 8px #888;pointer-events:auto;';
 var t=document.createElement('div'); t.className='RadWindowTitle'; t.style.cssText='padding:3px 6px;background:#dde;font-weight:bold;';
 var c=document.createElement('a'); c.href='javascript:void(0)'; c.innerHTML='&#215;'; c.style.cssText='float:right;text-decoration:none;';
 c.onclick=function(){ w.Close(); }; var s=document.createElement('span'); s.textContent=d.title||'';
 t.appendChild(c); t.appendChild(s); var f=document.createElement('iframe'); f.frameBorder='0'; f.name=d.name; f.style.cssText='border:0;display:block;';
 b.appendChild(t); b.appendChild(f); o.appendChild(b); document.body.appendChild(o);
 this._o=o; this._b=b; this._f=f; this._title=s; f.radWindow=this;
 this.SetSize(d.width,d.height); f.src=url||d.url||'about:blank';
}
RadWindowObject.prototype.SetSize=function(wd,ht){ this._f.style.width=typeof(wd)=='number'?wd+'px':wd; this._f.style.height=typeof(ht)=='number'?ht+'px':ht; this.Center(); };
RadWindowObject.prototype.SetWidth=function(wd){ this.SetSize(wd,this._f.style.height); };
RadWindowObject.prototype.SetHeight=function(ht){ this.SetSize(this._f.style.width,ht); };
RadWindowObject.prototype.SetTitle=function(t){ this._title.textContent=t; };
RadWindowObject.prototype.SetUrl=function(u){ this._f.src=u; };
RadWindowObject.prototype.Center=function(){ var b=this._b; b.style.left=Math.max(0,(window.innerWidth-b.offsetWidth)/2)+'px'; b.style.top=Math.max(0,(window.innerHeight-b.offsetHeight)/2)+'px'; };
RadWindowObject.prototype.Show=function(){ this._o.style.display=''; };
RadWindowObject.prototype.Hide=function(){ this._o.style.display='none'; };
RadWindowObject.prototype.Close=function(ret){
 var w=this, cb=this._d.callback, r=(ret && typeof(ret)=='object' && 'length' in ret)? Array.prototype.slice.call(ret) : ret;
 setTimeout(function(){
  if(w._o.parentNode) w._o.parentNode.removeChild(w._o);
  if(cb && typeof(window[cb])=='function') window[cb](w,r);
 },0);
};
function radopen(url,name){
 var d=RadWindowDefinitions[name]||{name:name||'RadWindow',url:'',title:'',modal:true,width:'600px',height:'400px',callback:''};
 return new RadWindowObject(d,url);
}
function GetRadWindowManager(){ return { Open:radopen, open:radopen }; }";
	}

	/// <summary>The windows of a RadWindowManager; each added window becomes its child control.</summary>
	public class RadWindowCollection : System.Collections.CollectionBase
	{
		private readonly RadWindowManager owner;

		internal RadWindowCollection(RadWindowManager owner)
		{
			this.owner = owner;
		}

		public RadWindow this[int index]
		{
			get { return (RadWindow)List[index]; }
		}

		public void Add(RadWindow window)
		{
			List.Add(window);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			owner.Controls.Add((RadWindow)value);
		}
	}
}
