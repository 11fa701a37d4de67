using System;
using System.Drawing;
using System.Windows.Forms;

namespace XMPPClienteRallevia
{
    /// <summary>
    /// Configurações gerais: mostra as opções de Config; OK grava com SaveToFile, Cancelar fecha sem mudar nada.
    /// </summary>
    class JanelaConfig : Form
    {
        private Config configuracoes;
        private TableLayoutPanel tabela = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
        private TextBox textServidor, textServidorProxy, textPortaProxy, textUsuarioProxy, textSenhaProxy, textUsuariosAcessoRemoto;
        private NumericUpDown numPorta, numTamanhoFonte;
        private ComboBox comboTemaSom, comboFonte;
        private CheckBox checkProxyWindows, checkProxy, checkSom, checkAcessoRemoto, checkHistoricoLocal, checkConectarAutomatico,
            checkMultiplasInstancias, checkNotificar, checkArquivar, checkAceitarArquivo, checkBarraTarefas, checkMaximizado,
            checkListaExpandida, checkIgnorarAtencao;
        private Button OK, Cancelar;

        public JanelaConfig(Config configuracoes)
        {
            this.configuracoes = configuracoes;
            Text = "Configurações gerais";
            ClientSize = new Size(440, 560);
            StartPosition = FormStartPosition.CenterScreen;
            tabela.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 180));
            tabela.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            textServidor = Texto("Servidor", configuracoes.Servidor);
            numPorta = Numero("Porta", configuracoes.Porta, 1, 65535);
            checkProxyWindows = Marcar("Usar proxy do Windows", configuracoes.UsarProxyWindows);
            checkProxy = Marcar("Usar proxy", configuracoes.UsarProxy);
            textServidorProxy = Texto("Servidor proxy", configuracoes.ServidorProxy);
            textPortaProxy = Texto("Porta do proxy", configuracoes.PortaProxy);
            textUsuarioProxy = Texto("Usuário do proxy", configuracoes.UsuarioProxy);
            textSenhaProxy = Texto("Senha do proxy", configuracoes.SenhaProxy);
            textSenhaProxy.UseSystemPasswordChar = true;
            checkSom = Marcar("Som", configuracoes.Som);
            comboTemaSom = Lista("Tema de som", Enum.GetNames(typeof(SonsTema)), configuracoes.TemadeSom.ToString(), ComboBoxStyle.DropDownList);
            checkAcessoRemoto = Marcar("Aceitar acesso remoto", configuracoes.AceitaAcessoRemoto);
            textUsuariosAcessoRemoto = Texto("Usuários do acesso remoto (separados por vírgula)",
                configuracoes.UsuariosAcessoRemoto == null ? "" : String.Join(",", configuracoes.UsuariosAcessoRemoto));
            checkHistoricoLocal = Marcar("Salvar histórico local", configuracoes.SalvarHistoricoLocal);
            checkConectarAutomatico = Marcar("Conectar automaticamente", configuracoes.ConectarAutomatico);
            checkMultiplasInstancias = Marcar("Permitir várias instâncias", configuracoes.MultiplasInstancias);
            checkNotificar = Marcar("Notificar mensagens", configuracoes.notificarMensagem);
            checkArquivar = Marcar(Textos.autoarquivar, configuracoes.autoArquivar);
            checkAceitarArquivo = Marcar("Aceitar arquivos automaticamente", configuracoes.autoAceitarArquivo);
            checkBarraTarefas = Marcar("Mostrar na barra de tarefas", configuracoes.mostrarBarraTarefas);
            checkMaximizado = Marcar("Abrir conversas maximizadas", configuracoes.iniciarMaximizado);
            checkListaExpandida = Marcar("Lista de contatos expandida", configuracoes.listaContatosExpandida);
            checkIgnorarAtencao = Marcar("Ignorar chamadas de atenção", configuracoes.ignorarAtencao);
            string[] fontes = Array.ConvertAll(FontFamily.Families, f => f.Name);
            comboFonte = Lista("Fonte das conversas", fontes, configuracoes.ChatFont, ComboBoxStyle.DropDown);
            numTamanhoFonte = Numero("Tamanho da fonte", configuracoes.ChatFontSize, 6, 72);

            OK = new Button { Text = "OK" };
            Cancelar = new Button { Text = Textos.Cancelar };
            OK.Click += OK_Click;
            Cancelar.Click += (s, e) => Close();
            FlowLayoutPanel botoes = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            botoes.Controls.Add(Cancelar);
            botoes.Controls.Add(OK);
            Controls.Add(tabela);
            Controls.Add(botoes);
            AcceptButton = OK;
            CancelButton = Cancelar;
        }

        private Control Linha(string rotulo, Control controle)
        {
            tabela.Controls.Add(new Label { Text = rotulo, AutoSize = true, Anchor = AnchorStyles.Left });
            controle.Dock = DockStyle.Fill;
            tabela.Controls.Add(controle);
            return controle;
        }

        private TextBox Texto(string rotulo, string valor)
        {
            return (TextBox)Linha(rotulo, new TextBox { Text = valor ?? "" });
        }

        private NumericUpDown Numero(string rotulo, int valor, int minimo, int maximo)
        {
            return (NumericUpDown)Linha(rotulo, new NumericUpDown { Minimum = minimo, Maximum = maximo, Value = Math.Max(minimo, Math.Min(maximo, valor)) });
        }

        private CheckBox Marcar(string rotulo, bool valor)
        {
            tabela.Controls.Add(new Label());
            CheckBox check = new CheckBox { Text = rotulo, Checked = valor, AutoSize = true };
            tabela.Controls.Add(check);
            return check;
        }

        private ComboBox Lista(string rotulo, string[] itens, string valor, ComboBoxStyle estilo)
        {
            ComboBox combo = new ComboBox { DropDownStyle = estilo };
            combo.Items.AddRange(itens);
            Linha(rotulo, combo);
            combo.Text = valor ?? "";
            if (estilo == ComboBoxStyle.DropDownList)
                combo.SelectedItem = valor;
            return combo;
        }

        private void OK_Click(object sender, EventArgs e)
        {
            configuracoes.Servidor = textServidor.Text.Trim();
            configuracoes.Porta = (int)numPorta.Value;
            configuracoes.UsarProxyWindows = checkProxyWindows.Checked;
            configuracoes.UsarProxy = checkProxy.Checked;
            configuracoes.ServidorProxy = textServidorProxy.Text.Trim();
            configuracoes.PortaProxy = textPortaProxy.Text.Trim();
            configuracoes.UsuarioProxy = textUsuarioProxy.Text;
            configuracoes.SenhaProxy = textSenhaProxy.Text;
            configuracoes.Som = checkSom.Checked;
            configuracoes.TemadeSom = (SonsTema)Enum.Parse(typeof(SonsTema), (string)comboTemaSom.SelectedItem);
            configuracoes.AceitaAcessoRemoto = checkAcessoRemoto.Checked;
            configuracoes.UsuariosAcessoRemoto = Array.ConvertAll(textUsuariosAcessoRemoto.Text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), u => u.Trim());
            configuracoes.SalvarHistoricoLocal = checkHistoricoLocal.Checked;
            configuracoes.ConectarAutomatico = checkConectarAutomatico.Checked;
            configuracoes.MultiplasInstancias = checkMultiplasInstancias.Checked;
            configuracoes.notificarMensagem = checkNotificar.Checked;
            configuracoes.autoArquivar = checkArquivar.Checked;
            configuracoes.autoAceitarArquivo = checkAceitarArquivo.Checked;
            configuracoes.mostrarBarraTarefas = checkBarraTarefas.Checked;
            configuracoes.iniciarMaximizado = checkMaximizado.Checked;
            configuracoes.listaContatosExpandida = checkListaExpandida.Checked;
            configuracoes.ignorarAtencao = checkIgnorarAtencao.Checked;
            configuracoes.ChatFont = comboFonte.Text.Trim();
            configuracoes.ChatFontSize = (int)numTamanhoFonte.Value;
            configuracoes.SaveToFile();
            Close();
        }
    }
}
