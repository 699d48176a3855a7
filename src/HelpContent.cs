namespace TlsWorkbench;

/// <summary>
/// Static catalogue of the local help topics, with an accent- and case-insensitive search over
/// their titles and bodies.
/// </summary>
public static class HelpContent
{
    /// <summary>Última fecha en que se revisó el contenido técnico de esta ayuda.</summary>
    public const string Reviewed = "31 de octubre de 2026";

    /// <summary>
    /// Returns the topics in catalogue order whose title or body contains the query. A blank or
    /// whitespace-only query returns every topic. A null query throws at Trim.
    /// </summary>
    public static IEnumerable<HelpTopic> Search(string query)
    {
        // The query is normalized once. Each topic is normalized again on every call, which is
        // cheap for a catalogue of this size.
        string normalized = Normalize(query.Trim());
        // Title and body are joined with a space so the title's last word does not fuse with the
        // body's first word. Ordinal comparison is enough here because both sides were already
        // normalized.
        return Topics.Where(t => normalized.Length == 0 || Normalize(t.Title + " " + t.Body).Contains(normalized, StringComparison.Ordinal));
    }

    /// <summary>
    /// Folds text for matching by stripping diacritics and upper-casing, so "que" finds "Qué" and
    /// "ano" finds "año".
    /// </summary>
    private static string Normalize(string value)
    {
        var b = new System.Text.StringBuilder();
        // FormD splits a precomposed letter into its base letter plus combining marks. For
        // example, "é" becomes "e" followed by a combining acute accent, and "ñ" becomes "n"
        // followed by a combining tilde.
        string decomposed = value.Normalize(System.Text.NormalizationForm.FormD);
        for (int i = 0; i < decomposed.Length; i++)
        {
            char c = decomposed[i];
            // Only the combining marks are NonSpacingMark, so dropping them keeps the base letters
            // and everything else.
            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
            {
                // The invariant culture keeps the folding independent of the es-BO default culture
                // that Program sets.
                b.Append(char.ToUpperInvariant(c));
            }
        }
        return b.ToString();
    }

    /// <summary>
    /// The list order is the display order. The two-digit prefix in each title keeps that order
    /// visible, and titles are also searchable text.
    /// </summary>
    public static IReadOnlyList<HelpTopic> Topics { get; } =
    [
        new("01 · Qué hace la aplicación", """
zenteTo Protege permite consultar y preparar cambios en la configuración TLS de Windows, especialmente en equipos con IIS. Es una aplicación propia en C#/.NET 9 y WinForms.

SCHANNEL: configura protocolos cliente/servidor, cifrados, hashes e intercambios de claves. Conjuntos de cifrado: agrega, elimina y ordena conjuntos de cifrado. Opciones avanzadas: configura DHE y FIPS. Plantillas: carga, guarda y descubre archivos .ictpl y ofrece cinco perfiles históricos.

El botón «Leer configuración» consulta el estado del equipo. «Crear respaldo» guarda una copia en JSON y «Revisar cambios» muestra el plan antes de aplicarlo. «Exportar .reg» genera un archivo revisable. «Aplicar» escribe los cambios y crea antes un respaldo; «Restaurar respaldo» recupera sus valores. La pestaña «Sitios locales» lista los enlaces HTTPS de IIS y «Análisis externo» prepara una consulta a SSL Labs.

La edición es local hasta Aplicar. Exportar no aplica, pero importar después el .reg mediante Windows sí puede escribir el registro. Restaurar respaldo también escribe; Reiniciar Windows reinicia solo tras confirmación. Esas acciones no son necesarias para leer esta ayuda.
"""),
        new("02 · Riesgo conocido no significa hallazgo", """
Esta ayuda explica riesgos de configuración; NO es un informe de vulnerabilidades detectadas en tu máquina. Un algoritmo listado puede estar deshabilitado, no estar soportado por el SO o no negociarse con clientes reales.

Para confirmar exposición hay que verificar el servicio, su versión y parches, la configuración efectiva y una conexión TLS real. Una entrada del registro no demuestra que un ataque sea explotable. Tampoco una buena calificación externa demuestra que todo el servidor o la aplicación web sea seguro.

Las recomendaciones dependen del sistema operativo, las aplicaciones y los requisitos de compatibilidad. Esta edición no realiza análisis de CVE, certificados, ataques ni negociación TLS por sí misma. La documentación es local, se revisó el 31 de octubre de 2026 y puede quedar desactualizada.

Usar AES o TLS 1.2 no elimina fallos de implementación, certificados mal configurados, permisos incorrectos ni vulnerabilidades del sitio web.
"""),
        new("03 · Valores y alcance de SCHANNEL", """
En protocolos, cifrados, hashes e intercambios: 0 deshabilita; -1 o 1 representan habilitación según el valor administrado; una celda vacía elimina el valor explícito y deja actuar al predeterminado del SO. Vacío NO significa seguro ni deshabilitado. DHE se expresa en bits y FIPS usa 0/1; no aplicar la misma interpretación a todos los campos.

Cliente y servidor corresponden al rol TLS de las aplicaciones, no a los visitantes de un sitio concreto. Estos ajustes pueden afectar servicios que usan SCHANNEL en todo el equipo; no se limitan a IIS. Aplicaciones con otra biblioteca TLS pueden ignorarlos.

Los valores y el soporte efectivos dependen de Windows y de las directivas. Una directiva administrada puede volver a imponer su configuración. Comprobar el comportamiento real después de aplicar.

Referencia: Microsoft, configuración TLS del registro.
https://learn.microsoft.com/en-us/windows-server/security/tls/tls-registry-settings
"""),
        new("04 · Protocolos antiguos y POODLE", """
PCT y Multi-Protocol Unified Hello son mecanismos heredados. SSL 2.0 está prohibido por el estándar; SSL 3.0 tampoco debe usarse. Su presencia en el catálogo facilita interpretar configuraciones antiguas, no recomienda activarlos.

SSL 3.0 con CBC está asociado a POODLE: bajo condiciones de ataque activo y suficientes solicitudes, un atacante puede aprovechar su tratamiento del relleno para recuperar información. No basta con leer «SSL 3.0» en una lista para confirmar ese escenario en este equipo.

TLS 1.0 y 1.1 están formalmente obsoletos. Carecen de mecanismos modernos y mantener compatibilidad heredada amplía las posibilidades de configuración débil. Retirarlos puede interrumpir clientes o agentes antiguos: identificar dependencias y probar la migración.

Referencias:
SSL 2.0: https://www.rfc-editor.org/rfc/rfc6176.html
SSL 3.0: https://www.rfc-editor.org/rfc/rfc7568.html
TLS 1.0/1.1: https://www.rfc-editor.org/rfc/rfc8996.html
"""),
        new("05 · TLS 1.2, TLS 1.3 y límites", """
TLS 1.2 requiere una selección adecuada de algoritmos y una implementación actualizada. TLS 1.3 simplifica la negociación y elimina opciones antiguas. Comprobar soporte y compatibilidad en los extremos antes de definir la política.

Esta aplicación reproduce un catálogo histórico que llega a TLS 1.2. NO administra TLS 1.3 ni permite deducir su estado por ausencia de una fila. No crear claves para aparentar soporte: un registro no agrega capacidades criptográficas al sistema operativo.

Habilitar TLS 1.2 no corrige por sí solo una conjunto de cifrado débil ni un certificado inválido. Deshabilitar todos los protocolos compatibles puede impedir las conexiones en lugar de protegerlas.

Referencia: recomendaciones IETF para TLS.
https://www.rfc-editor.org/rfc/rfc9325.html
"""),
        new("06 · NULL, DES y RC2: confidencialidad", """
NULL significa ausencia de cifrado de los datos: aunque una conexión tenga otros controles, no proporciona confidencialidad del contenido. No usarlo para tráfico sensible.

DES 56/56 utiliza una clave demasiado corta para necesidades modernas. Las variantes de exportación de RC2 con claves reducidas tampoco proporcionan una protección adecuada. No interpretar un número mayor en la etiqueta de un algoritmo antiguo como una garantía de seguridad.

Medida práctica: revisar qué conjuntos de cifrado dependen de estos algoritmos y retirar las opciones heredadas que realmente puedan negociarse, con pruebas de compatibilidad. Conservar solo opciones justificadas por la política vigente.

Referencias:
NULL en TLS: https://www.rfc-editor.org/rfc/rfc5246.html
Longitudes y algoritmos: https://www.rfc-editor.org/rfc/rfc9325.html
"""),
        new("07 · RC4: sesgos y recuperación de datos", """
RC4 presenta debilidades estadísticas en el flujo de cifrado. En determinados escenarios, observar suficientes mensajes cifrados permite inferir información del texto. El IETF prohíbe negociar conjuntos de cifrado RC4 en todas las versiones TLS.

Las variantes RC4 40/128, 56/128, 64/128 y 128/128 no se vuelven apropiadas para TLS por aumentar su longitud de clave: el problema no es únicamente el tamaño.

Medida: retirar RC4 de la política efectiva y comprobar con clientes representativos que existe una alternativa compatible. No reactivarlo como solución permanente a un fallo de conexión; identificar el cliente o servicio heredado que lo exige.

Referencia: prohibición de RC4 en TLS.
https://www.rfc-editor.org/rfc/rfc7465.html
"""),
        new("08 · Triple DES y Sweet32", """
Triple DES usa bloques de 64 bits. En conexiones con suficiente volumen de datos, las colisiones de bloques pueden permitir ataques de la familia Sweet32 bajo condiciones concretas. Una etiqueta de 168 bits no elimina el problema del tamaño de bloque.

NIST dejó de permitir TDEA/Triple DES para aplicar nueva protección criptográfica después de 2023. Eso es distinto de descifrar datos históricos ya protegidos.

Medida: planificar la retirada de conjuntos de cifrado 3DES y verificar alternativas. Que un perfil histórico habilite «Triple DES 168» no lo convierte en una política apropiada hoy. No afirmar que una conexión concreta es explotable sin comprobar volumen, modo y condiciones del servicio.

Referencias:
Investigación Sweet32: https://sweet32.info/
NIST: https://csrc.nist.gov/news/2023/nist-to-withdraw-sp-800-67-rev-2
"""),
        new("09 · AES: algoritmo, modo y autenticación", """
AES-128 y AES-256 no son equivalentes a una política TLS completa. Importan también el modo, el intercambio de claves, la autenticación y la implementación.

AES-GCM es un modo de cifrado autenticado (AEAD): protege confidencialidad e integridad. Su seguridad exige, entre otras condiciones, un manejo correcto de los nonces; ese detalle lo implementa la biblioteca TLS, no este editor.

AES-CBC y AES-GCM no deben confundirse. Una etiqueta «AES habilitado» no indica por sí misma cuál se negocia. Esta aplicación permite editar nombres de conjuntos de cifrado, pero no implementa AES ni puede garantizar la ausencia de fallos en Windows o en otra biblioteca.

Medida: revisar las conjuntos de cifrado efectivas y mantener el proveedor TLS actualizado; no basar la decisión solo en «128 frente a 256».

Referencia: AES-GCM en TLS.
https://www.rfc-editor.org/rfc/rfc5288.html
"""),
        new("10 · Hashes: MD5, SHA-1 y SHA-2", """
MD5 no es adecuado donde se necesita resistencia a colisiones, por ejemplo firmas. SHA-1 también tiene debilidades de colisión. «SHA» en el catálogo corresponde a SHA-1; SHA 256, SHA 384 y SHA 512 pertenecen a SHA-2.

No extrapolar una colisión de hash a todos sus usos: una firma, HMAC y la función de derivación de TLS tienen contextos diferentes. No es correcto decir que cualquier uso de HMAC-SHA1 permite falsificar mensajes por el mero hecho de existir colisiones SHA-1.

Marcar SHA-256 no cambia la firma de un certificado ya emitido ni convierte una conjunto de cifrado antigua en moderna. Revisar certificados y conjuntos de cifrado por separado. Un cambio indiscriminado de hashes puede romper interoperabilidad.

Referencias:
MD5/HMAC-MD5: https://www.rfc-editor.org/rfc/rfc6151.html
SHA-1: https://www.rfc-editor.org/rfc/rfc6194.html
"""),
        new("11 · Intercambio de claves: RSA y ECDHE", """
El intercambio de claves establece el secreto de sesión. No es lo mismo que el cifrado simétrico que protege los datos.

En TLS 1.2, una conjunto de cifrado TLS_RSA_* usa transporte de claves RSA y no ofrece secreto hacia adelante: la exposición posterior de la clave privada puede comprometer sesiones registradas. ECDHE o DHE usan claves efímeras y pueden ofrecer esa propiedad cuando se implementan correctamente.

RSA como firma de un certificado no equivale a transporte RSA: una conjunto de cifrado ECDHE_RSA combina intercambio efímero con autenticación RSA. El elemento «ECDH» del registro tampoco prueba que la conjunto de cifrado negociada sea ECDHE.

Medida: leer el nombre completo de la conjunto de cifrado y comprobar la negociación. Activar un grupo de intercambio no obliga por sí solo a usar una conjunto de cifrado concreta.

Referencia: mecanismos de claves TLS 1.2.
https://www.rfc-editor.org/rfc/rfc5246.html
"""),
        new("12 · DHE y Logjam: grupos y tamaño", """
DHE utiliza parámetros Diffie-Hellman de campo finito. Los grupos débiles, especialmente los de exportación, están relacionados con ataques como Logjam. Reutilizar grupos pequeños ampliamente puede facilitar trabajo de precomputación.

Los grupos FFDHE estandarizados empiezan en 2048 bits. El tamaño no es el único criterio: importan la calidad y validación del grupo, la implementación y los extremos de la conexión.

DHE Minimum Key Length configura ServerMinKeyBitLength en SCHANNEL. No cambia el tamaño de un certificado RSA ni de una curva ECDHE. Un valor mayor puede aumentar el coste de cómputo o excluir clientes. Que la aplicación acepte un valor pequeño no lo recomienda para producción.

Medida: verificar soporte del SO y el grupo efectivamente negociado; no tomar el DWORD como prueba de que toda conexión usa ese tamaño.

Referencias:
FFDHE: https://www.rfc-editor.org/rfc/rfc7919.html
Investigación Logjam: https://weakdh.org/
"""),
        new("13 · conjuntos de cifrado y prioridad de negociación", """
Una conjunto de cifrado combina varios mecanismos. Por ejemplo, TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256 describe intercambio efímero, autenticación RSA y protección AES-GCM; los componentes se deben evaluar juntos.

Priorizar una conjunto de cifrado fuerte no elimina las débiles que sigan permitidas: otro cliente podría negociar una alternativa. Retirar todas las conjuntos de cifrado compatibles causa fallos de conexión. Una cadena escrita a mano tampoco instala soporte criptográfico que Windows no tenga.

«Usar el orden de cifrado predeterminado del sistema» elimina la política explícita y utiliza la configuración aplicable del sistema. No significa «solo conjuntos de cifrado seguras». Verificar tanto la lista permitida como la negociación real.

Referencia: selección de algoritmos y conjuntos de cifrado TLS.
https://www.rfc-editor.org/rfc/rfc9325.html
"""),
        new("14 · FIPS y habilitación explícita", """
FIPS Algorithm Policy controla una política de Windows. Activarla NO certifica el servidor ni garantiza que todas sus aplicaciones usen módulos validados. La validación FIPS se refiere a módulos y versiones concretos, con condiciones de operación. Revisar requisitos, certificados de validación y dependencias.

Un perfil llamado «FIPS 140-2» es un conjunto histórico de valores; su nombre no acredita cumplimiento vigente. La política puede afectar compatibilidad y no sustituye una revisión criptográfica.

«Usar el valor 1 para habilitar protocolos» cambia la codificación de habilitación de los protocolos de -1 a 1 al preparar el plan. No agrega autenticación ni un nivel extra de protección y no omite controles de Windows. El estado efectivo sigue dependiendo del SO.

Referencia: módulos validados y modo de operación FIPS en Windows.
https://learn.microsoft.com/en-us/windows/security/security-foundations/certification/fips-140-validation
"""),
        new("15 · Plantillas y perfiles históricos", """
Los perfiles Predeterminado, Buenas prácticas, Estricto, PCI 3.2 y FIPS 140-2 reproducen políticas históricas de 2020 para comparación. «Buenas prácticas», «Estricto», «PCI» o «FIPS» no garantizan seguridad ni cumplimiento actuales. Revisar cada valor antes de usarlo.

La selección de Windows interpreta las condiciones del archivo; no actualiza Windows ni agrega TLS 1.3. La interfaz superpone una plantilla parcial al perfil actual: los elementos ausentes conservan valores previos. Un elemento explícito sin value puede restablecer el predeterminado.

Una plantilla de terceros puede proponer configuraciones débiles aunque sea XML válido. El importador no usa DTD ni entidades externas, pero esa validación de formato no evalúa la calidad de la política. Las versiones v1/v2 no se migran en esta edición.

Medida: confirmar la procedencia, cargar sin aplicar, revisar Revisar cambios y comparar con el respaldo. Leer un archivo de plantilla no aplica sus valores.
"""),
        new("16 · Respaldos, Aplicar y disponibilidad", """
Antes de cambiar: Leer configuración → Crear respaldo → preparar el perfil → Revisar cambios. El respaldo JSON conserva los valores administrados, no es una copia completa de Windows, IIS, certificados o claves privadas.

Aplicar necesita permisos para escribir HKLM y crea primero un respaldo nuevo. Si falla intenta revertir lo escrito; un cierre del proceso, un corte eléctrico o errores de permisos pueden impedir una restauración completa. Guardar el respaldo en una ubicación accesible y protegida.

Restaurar respaldo también escribe y puede reintroducir una configuración débil antigua. El archivo se valida por esquema, direcciones y nombre de máquina, pero no lleva firma que pruebe su autoría o integridad. No tratarlo como una evidencia criptográfica confiable de su origen.

Un cambio de TLS puede cortar HTTPS u otros servicios dependientes y el acceso administrativo. Probar en un entorno representativo, disponer de recuperación independiente y usar una ventana de mantenimiento. Reiniciar cuando corresponda y comprobar servicios después.
"""),
        new("17 · IIS, certificados y escáner externo", """
Sitios locales lista enlaces HTTPS de IIS; no valida certificados ni garantiza que el tráfico público termine en ese mismo equipo. Un balanceador, proxy o CDN puede gestionar otra configuración TLS.

Verificar por separado nombre del servicio, cadena de confianza y vigencia del certificado. Cambiar cifrados no renueva un certificado, corrige un nombre incorrecto ni protege una clave privada filtrada.

El análisis remoto lo realiza Qualys SSL Labs (https://www.ssllabs.com/), un servicio gratuito sujeto a sus propias condiciones. zenteTo Protege es un cliente MIT de zenteTo, sin afiliación ni respaldo oficial de Qualys.

Introduce un correo previamente registrado en la API y confirma el alcance autorizado. «Consultar servicio» contacta a la API y muestra todos los avisos originales; luego «Analizar aquí» permite solicitar y consultar el informe. Se comparte el dominio y el correo con Qualys, y sus servidores pueden conectarse al destino. El programa no registra una cuenta automáticamente. La licencia MIT no autoriza cualquier uso comercial o publicación de resultados.

Los resultados aparecen en esta pantalla con su fuente. Los avisos se conservan en su idioma original. «Sin dato» no equivale a un resultado negativo. Cancelar detiene la consulta local; el análisis remoto puede continuar. También puedes importar un informe JSON propio, cuyo origen no se verifica automáticamente, o abrir el informe en el sitio del proveedor. Leer esta ayuda o abrir la pestaña no inicia tráfico.

Un resultado externo describe lo alcanzable desde ese servicio y momento; no cubre todos los sitios internos ni vulnerabilidades de la aplicación web.

Referencia: identidad del servicio en TLS.
https://www.rfc-editor.org/rfc/rfc9525.html
Condiciones del proveedor: https://www.ssllabs.com/about/terms.html
"""),
        new("18 · Cómo comprobar el resultado", """
1. Identificar los servicios y clientes afectados. Guardar el estado previo y disponer de acceso de recuperación.
2. Revisar Windows, parches, directivas y el punto donde termina TLS.
3. Preparar el cambio y leer Revisar cambios; evitar aplicar un perfil por su nombre sin comprobar sus valores.
4. Probar en un entorno representativo y aplicar durante mantenimiento.
5. Reiniciar si el cambio lo requiere. Volver a leer la configuración y verificar conexiones reales con clientes importantes.
6. Documentar qué protocolos y conjuntos de cifrado se negociaron, la validez del certificado y cualquier fallo. Restaurar valores si es necesario y volver a comprobar.

Leer de nuevo el registro confirma persistencia, no seguridad de la negociación. Una prueba exitosa no demuestra equivalencia absoluta ni ausencia de vulnerabilidades. Las pruebas de desarrollo de esta aplicación usaron persistencia aislada en HKCU; no se aplicó su política TLS a HKLM durante aquella evaluación.
""")
    ];
}
