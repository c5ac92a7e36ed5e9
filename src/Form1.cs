namespace Service_TEC_1089{
	public partial class Form1:System.Windows.Forms.Form{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="Form1"/>.
		/// </summary>
		public Form1(){
			//
			// Обязательно для поддержки конструктора формы Windows
			//
			BulkParRecord_LabelValues=new System.Windows.Forms.Label[1000];
			// Both arrays have fixed length 1000; record indexes must stay below that.
			BulkParRecord_ComboValues=new System.Windows.Forms.ComboBox[1000];
			BootloaderBinaryReader=null;
			BootloaderSeSoTcpErrorText="";
			BootloaderSeSoTcpStatus=BootloaderSeSoTcpStatuses.Idle;
			bool initialized=false;
			try{
				InitializeComponent();
				initialized=true;
			}
			finally{
				if(!initialized){
					// If InitializeComponent throws, the form is disposed before the exception
					// leaves the constructor, so a half-built window never holds resources.
					base.Dispose(true);
				}
}
		}
		private void delete_components(){
			// Освободите все используемые ресурсы.
			System.ComponentModel.IContainer container=components;
			if(container!=null){
				container.Dispose();
			}
}
	}
}
