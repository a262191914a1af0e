// Funciones de cliente comunes a las páginas de GRSalas.

// Lanza en el servidor el evento indicado: las páginas lo leen en ExecuteEvent(__EVENTTARGET_FNC, __EVENTARGUMENT_FNC).
function LanzarEvento(evento, argumento) {
    var formulario = document.forms[0];
    formulario.__EVENTTARGET_FNC.value = evento;
    formulario.__EVENTARGUMENT_FNC.value = (argumento === undefined || argumento === null) ? '' : argumento;
    formulario.submit();
}

// Fila de una rejilla de búsqueda pulsada.
function FilaSeleccionada(indice) {
    LanzarEvento('filaSeleccionada', indice);
}

// Abre una página en una ventana emergente (un marco modal) del alto y ancho indicados.
function AbrirEmergente(url, alto, ancho) {
    $.modal('<iframe src="' + url + '" style="border:0;width:' + ancho + 'px;height:' + alto + 'px"></iframe>',
        { containerCss: { width: ancho + 'px', height: alto + 'px' } });
}

// Muestra un aviso o un mensaje de error (html) en una ventana emergente.
function MostrarMensaje(tipo, mensaje, ancho, alto) {
    var estilo = { width: (ancho ? ancho : 450) + 'px' };
    if (alto) estilo.height = alto + 'px';
    $(function () {
        $.modal('<div class="mensaje ' + tipo + '"><div class="texto">' + mensaje + '</div>' +
            '<input type="button" value="Aceptar" onclick="$.modal.close();" /></div>', { containerCss: estilo });
    });
}

// Pregunta si se da de baja el registro que no se puede eliminar porque otros lo usan; si se acepta, lanza "darBaja".
function ConfirmarBaja() {
    if (confirm('El registro está en uso y no se puede eliminar. ¿Desea darlo de baja?'))
        LanzarEvento('darBaja');
}

// Elimina el registro de la página de edición tras confirmarlo (el servidor lo recibe en ExecuteEvent como "EliminarRegistro").
function EliminarRegistro() {
    LanzarEvento('EliminarRegistro', '');
}

// Búsqueda abierta en modo lista (TipoBusqueda=lista) en una ventana emergente: la página que la abrió recibe el registro
// elegido como el evento indicado en su ExecuteEvent.
function ActualizaBusquedaAbogado(id, evento) {
    LanzarEvento(evento, id);
}

// Solo deja escribir dígitos (control numérico de Ralsara).
function SoloNumeros(e) {
    var tecla = e.which || e.keyCode;
    return tecla < 32 || (tecla >= 48 && tecla <= 57);
}

// Persona elegida en el buscador de usuarios (BuscarUsuarioGesusu.aspx), que la llama en la página que lo abrió (Reserva.aspx):
// la deja como solicitante y la página la recoge en su evento "ActualizarSolicitante" ("nombre,email").
function ActualizaUsuario(nombre, email) {
    $('[id$=hdnNombreSolicitante]').val(nombre);
    $('[id$=txtSolicitante_textBoxResultado]').val(email);
    LanzarEvento('ActualizarSolicitante', nombre + ',' + email);
}
