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

// Reservas (Reserva.aspx y sus ventanas emergentes SeleccionarSala.aspx y Periodicidad.aspx) ------------------------------------

// Fecha u hora cambiada: el servidor vuelve a calcular la disponibilidad de las salas (y pasa al campo siguiente al indicado).
function CalcularSalas(campo) {
    LanzarEvento('CalcularSalas', campo);
}

// Fecha de inicio cambiada: el servidor vuelve a calcular las repeticiones de la reserva y la disponibilidad de las salas.
function CalcularPeriodicidad_Salas() {
    LanzarEvento('CalcularPeriodicidadSalas');
}

// Filtro de videoconferencia o de medios audiovisuales cambiado.
function CalcularPeriodicidadSalas_VideoAudio() {
    LanzarEvento('CalcularPeriodicidadSalas_VideoAudio');
}

// Graba después de aceptar que las fechas de fin de semana no se reservan (la reserva o su periodicidad; una repetición).
function GuardarSalir() {
    LanzarEvento('GuardarSalir');
}

function GuardarSalirRepeticion() {
    LanzarEvento('GuardarSalirRepeticion');
}

// Vuelta a Reserva.aspx de sus ventanas emergentes: la periodicidad (Periodicidad.aspx) o la sala elegida (SeleccionarSala.aspx)
// ya están en la reserva de la sesión, y la página las recoge.
function ActualizarDatos() {
    LanzarEvento('ActualizarDatos');
}

// Otro nombre con el que las ventanas emergentes piden lo mismo.
function Actualizar() {
    ActualizarDatos();
}

// Periodicidad.aspx: un dato cambiado vuelve a calcular las fechas.
function CalcularDatos() {
    LanzarEvento('calcularDatos');
}

// Deja 1 en la caja numérica que se ha vaciado (las casillas no cambian).
function ValorDefecto(control) {
    if (control.type === 'text' && $.trim(control.value) === '')
        control.value = '1';
}

// Escribe como hh:mm la hora de la caja ("9" es 09:00, "930" es 09:30).
function HoraFormat(e, formato) {
    var caja = e.target || e.srcElement;
    var digitos = caja.value.replace(/\D/g, '').substr(0, 4);
    if (digitos === '')
        return;
    if (digitos.length <= 2)
        digitos += '00';
    else if (digitos.length === 3)
        digitos = '0' + digitos;
    caja.value = ('0' + digitos.substr(0, digitos.length - 2)).slice(-2) + ':' + digitos.substr(digitos.length - 2, 2);
}

// Rejilla de disponibilidad de las salas: se pintan las horas arrastrando sobre las celdas de una sala. Al soltar, en Reserva.aspx
// el servidor toma la sala, la fecha y las horas ("ActualizarSalaHorario"); en SeleccionarSala.aspx las horas pasan a sus cajas.
var celdaComienzo = null;

function CeldasFila(id) {
    return $('#' + id).closest('table[id*=_rptHora]').find('div[id*=_pnl]');
}

function Principio(id) {
    celdaComienzo = id;
    marcarCelda(id);
}

function marcarCelda(id) {
    if (celdaComienzo === null)
        return;
    var celdas = CeldasFila(celdaComienzo);
    var desde = celdas.index($('#' + celdaComienzo)), hasta = celdas.index($('#' + id));
    if (hasta < 0)
        return;
    var color = $('[id$=lblSeleccionada]').css('background-color');
    celdas.each(function (i) {
        var celda = $(this).add($(this).find('span'));
        if (celda.data('color') === undefined)
            celda.each(function () { $(this).data('color', $(this).css('background-color')); });
        var marcada = i >= Math.min(desde, hasta) && i <= Math.max(desde, hasta);
        celda.each(function () { $(this).css('background-color', marcada ? color : $(this).data('color')); });
    });
}

function Final(id) {
    if (celdaComienzo === null)
        return;
    var celdas = CeldasFila(celdaComienzo);
    var desde = celdas.index($('#' + celdaComienzo)), hasta = celdas.index($('#' + id));
    celdaComienzo = null;
    if (hasta < 0)
        return;
    var horaInicio = celdas.eq(Math.min(desde, hasta)).find('span[id*=_lblHora]').text().split('/')[0];
    var horaFin = celdas.eq(Math.max(desde, hasta)).find('span[id*=_lblHora]').text().split('/')[1];
    if (horaFin === '00:00')
        horaFin = '23:59';
    if ($('[id$=hiddenIdSala]').length === 0) {
        $('[id$=txtHoraInicio_TextBoxResultado]').val(horaInicio);
        $('[id$=txtHoraFin_TextBoxResultado]').val(horaFin);
        return;
    }
    $('[id$=hiddenIdSala]').val($('#' + id).closest('table[id*=_rptHora]').closest('tr').find('input[id*=_txtIdSala]').val());
    $('[id$=hiddenHoraInicio]').val(horaInicio);
    $('[id$=hiddenHoraFin]').val(horaFin);
    $('[id$=hiddenFecha]').val($('[id$=dpFechaInicio_TextBoxResultado]').val());
    LanzarEvento('ActualizarSalaHorario');
}

// El botón del ratón se ha soltado fuera de las celdas: no hay arrastre.
function vaciarVariableComienzo() {
    celdaComienzo = null;
}

// Asistentes de la reserva: al escribir el correo o el nombre se ofrecen en la lista lstPersonas las personas de arrayPersonas
// ("[correo]Nombre Apellidos") que lo contienen; la elegida llena el correo y el nombre de la fila. Reserva.aspx solo envía
// arrayPersonas al abrirse: se guarda para las vueltas de la página.
var temporizadorPersonas = null;

$(function () {
    if (typeof arrayPersonas !== 'undefined')
        sessionStorage.setItem('arrayPersonas', JSON.stringify(arrayPersonas));
});

function AbrirUsuario(indice, caja, email, nombre) {
    var lista = $('[id$=lstPersonas]');
    var texto = $.trim(caja.value).toLowerCase();
    var personas = typeof arrayPersonas !== 'undefined' ? arrayPersonas : JSON.parse(sessionStorage.getItem('arrayPersonas') || '[]');
    clearTimeout(temporizadorPersonas);
    lista.empty();
    if (texto.length < 2) {
        lista.hide();
        return;
    }
    $.each(personas, function (i, persona) {
        if (!persona || persona.toLowerCase().indexOf(texto) < 0)
            return;
        var correo = persona.substring(1, persona.indexOf(']')), nombreCompleto = persona.substring(persona.indexOf(']') + 1);
        $('<div class="persona"></div>').text(nombreCompleto + ' (' + correo + ')').appendTo(lista).click(function () {
            email.value = correo;
            nombre.value = nombreCompleto;
            lista.hide();
        });
    });
    var posicion = $(caja).offset();
    lista.css({ left: posicion.left, top: posicion.top + $(caja).outerHeight() }).toggle(lista.children().length > 0);
    lista.off('mouseenter mouseleave').hover(function () { clearTimeout(temporizadorPersonas); }, ocultar_retarda);
}

// Oculta la lista de personas al poco de salir de la caja, para que dé tiempo a elegir una.
function ocultar_retarda() {
    clearTimeout(temporizadorPersonas);
    temporizadorPersonas = setTimeout(function () { $('[id$=lstPersonas]').hide(); }, 1000);
}
